// Stand-in for the fullphat.libSnp client library, written from the calls in src/Program.cs.
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace fullphat.libSnp
{
	public enum HashTypes { SHA1 }
	public enum EncryptionAlgorithms { AES128 }
	public enum StatusCodes { Success = 0, BadSocket = 106, BadPacket = 107, NotRegistered = 202, AuthFailure = 211 }

	public static class Snp
	{
		public static SnpRequest RegisterRequest(string appId, string password, string title, string icon)
		{
			return new SnpRequest("REGISTER", "app-id", appId, "password", password, "title", title, "icon", icon);
		}

		public static SnpRequest NotifyRequest(string appId, string password, string classId, string title, string text, string icon, string uid, int priority)
		{
			return new SnpRequest("NOTIFY", "app-id", appId, "password", password, "id", classId, "title", title, "text", text, "icon", icon, "uid", uid, "priority", priority == 0 ? "" : priority.ToString());
		}
	}

	public class SnpRequest
	{
		private string action, password;
		private Dictionary<string, string> content = new();
		public Dictionary<string, string> Data { get; } = new();
		public Dictionary<string, string> Headers { get; } = new();
		public string Title { set { content["title"] = value; } }
		public string Text { set { content["text"] = value; } }
		public string Icon { set { content["icon"] = value; } }

		internal SnpRequest(string action, params string[] entries)
		{
			this.action = action;
			for (int i = 0; i < entries.Length; i += 2)
				if (entries[i + 1] != "")
					content[entries[i]] = entries[i + 1];
		}

		public void SetAuthentication(HashTypes hash, string password, EncryptionAlgorithms algorithm)
		{
			this.password = password;
		}

		public SnpResponse SendTo(string host, int port)
		{
			string head = "SNP/3.1 " + action;
			var entries = content.Concat(Data.ToDictionary(e => "data-" + e.Key, e => e.Value)).Concat(Headers);
			string body = string.Concat(entries.Select(e => e.Key + ": " + e.Value + "\r\n"));
			if (password != null)
			{
				byte[] salt = RandomNumberGenerator.GetBytes(16), iv = RandomNumberGenerator.GetBytes(16);
				byte[] key = Wire.Key(password, salt);
				head += " SHA1:" + Convert.ToHexString(SHA1.HashData(key)) + "." + Convert.ToHexString(salt) + " AES:" + Convert.ToHexString(iv);
				Aes aes = Aes.Create();
				aes.Key = key[..16];
				body = Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(body), iv)) + "\r\n";
			}
			try
			{
				using TcpClient client = new TcpClient(host, port);
				client.GetStream().Write(Encoding.UTF8.GetBytes(head + "\r\n" + body + "END\r\n"));
				List<string> reply = [.. Wire.ReadBlock(new StreamReader(client.GetStream())), ""];
				string number = reply.Find(line => line.StartsWith("error-number: "));
				if (reply[0] == "SNP/3.1 SUCCESS")
					return new SnpResponse(StatusCodes.Success);
				if ((reply[0] == "SNP/3.1 FAILED") && int.TryParse(number?.Substring(14), out int code))
					return new SnpResponse((StatusCodes)code);
				return new SnpResponse(StatusCodes.BadPacket);
			}
			catch (SocketException)
			{
				return new SnpResponse(StatusCodes.BadSocket);
			}
		}
	}

	public record SnpResponse(StatusCodes StatusCode)
	{
		public bool Success { get { return StatusCode == StatusCodes.Success; } }
	}

	// Shared with the listener stand-in.
	internal static class Wire
	{
		internal static byte[] Key(string password, byte[] salt)
		{
			return SHA1.HashData([.. Encoding.UTF8.GetBytes(password), .. salt]);
		}

		internal static List<string> ReadBlock(TextReader reader)
		{
			List<string> lines = new List<string>();
			for (string line = reader.ReadLine(); line != null && line != "END"; line = reader.ReadLine())
				lines.Add(line);
			return lines;
		}
	}
}
