// Stand-in for the notification server's SNP 3.1 listener with a password: prints what it gets.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using fullphat.libSnp;

HashSet<string> registered = new();
TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
while (true)
{
	using TcpClient client = listener.AcceptTcpClient();
	client.GetStream().Write(Encoding.UTF8.GetBytes(answer(Wire.ReadBlock(new StreamReader(client.GetStream())))));
}

string answer(List<string> request)
{
	Match head = Regex.Match(request[0], @"^SNP/3\.1 (\w+) SHA1:(\w+)\.(\w+) AES:(\w+)$");
	byte[] key = Wire.Key(args[1], Convert.FromHexString(head.Groups[3].Value));
	if (!head.Success || (Convert.ToHexString(SHA1.HashData(key)) != head.Groups[2].Value))
		return failed(StatusCodes.AuthFailure, "wrong or no password");
	Aes aes = Aes.Create();
	aes.Key = key[..16];
	byte[] plain = aes.DecryptCbc(Convert.FromHexString(request[1]), Convert.FromHexString(head.Groups[4].Value));
	string action = head.Groups[1].Value, appId = null;
	Console.WriteLine(action);
	foreach (string line in Encoding.UTF8.GetString(plain).Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
	{
		Console.WriteLine("\t" + line);
		if (line.StartsWith("app-id: "))
			appId = line.Substring(8);
	}
	if (action == "REGISTER")
		registered.Add(appId);
	else if (!registered.Contains(appId))
		return failed(StatusCodes.NotRegistered, "not registered");
	return "SNP/3.1 SUCCESS\r\nEND\r\n";
}

string failed(StatusCodes code, string reason)
{
	return "SNP/3.1 FAILED\r\nerror-number: " + (int)code + "\r\nerror-name: " + code + "\r\nreason: " + reason + "\r\nEND\r\n";
}
