/*
 * Prompts for a host, port and password, then sends two requests through the SNP library: a
 * registration followed by a notification. Both are authenticated with a SHA1 hash of the password
 * and AES128 encryption. The notification is only sent if the registration succeeds, and it uses
 * the same application identifier, host, port and password.
 */
using System;
using System.Security;
using System.Net;
using fullphat.libSnp;


namespace SnpSecureDemo
{
	class Program
	{
		static void Main(string[] args)
		{
			printBold("\nSecure SNP Demo");
			Console.WriteLine("\nCreate a SNP 3.1 listener in Snarl and give it a password.\nThen follow the prompts below:\n");
			
			string hostname = getString("Host [localhost]? ");
			int port = getPortNumber();
			// An empty answer or "." both mean the local machine, so pressing Enter targets
			// 127.0.0.1.
			if ((hostname == "") || (hostname == "."))
				hostname = "127.0.0.1";
			
			// getPortNumber returns -1 for an empty answer and 0 for non-numeric text, so "abc"
			// reaches the invalid branch as 0, and so does 70000.
			if (port == -1)
				port = 9442;
			else if ((port < 1) || (port > 65535))
			{
				printBold("Invalid port!");
				return;
			}

			string password = getPassword("Password? ");

			SnpRequest r = Snp.RegisterRequest("net.fullphat.secure_snp_demo", "super_secure", "Secure SNP Demo", "!system-locked"); 		// register an app to test this with
			r.SetAuthentication(HashTypes.SHA1, password, EncryptionAlgorithms.AES128);													// ...secure it with a password
			SnpResponse snpresp = r.SendTo(hostname, port);																					// ...send it and see what we get back

			// check response

			if (!snpresp.Success)
			{
				printBold("Register failed: " + snpresp.StatusCode.ToString());
				Console.ReadLine();
				return;
			}

			// send a notification

			r = Snp.NotifyRequest("net.fullphat.secure_snp_demo", "", "", "", "", "", "", 0);								// send a secure notification next
	        r.Title = "Hello, world!";
	        r.Text = "This is a test of encryption...";
	        r.Icon = "!system-locked";
	        r.Data["foo"] = "bar";
	        r.Headers["clacks"] = "GNU";
	        // Authentication belongs to each request, so the notification needs it set again.
	        r.SetAuthentication(HashTypes.SHA1, password, EncryptionAlgorithms.AES128);
	        snpresp = r.SendTo(hostname, port);

	        printBold(snpresp.StatusCode.ToString());
	        
		}

		private static void printBold(string text)
		{
			Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine(text);
			Console.ResetColor();
		}

		private static string getString(string prompt)
		{
			Console.Write(prompt);
			return Console.ReadLine();
		}

		private static string getPassword(string prompt = "Password? ")
		{
	    	SecureString ss = new SecureString();

			Console.Write(prompt);

	    	while (true)
	    	{
	        	ConsoleKeyInfo key = Console.ReadKey(true);

            	if (key.Key == ConsoleKey.Enter)
                	break;
            	else if (key.Key == ConsoleKey.Backspace)
            	{
                	if (ss.Length > 0)
                    {
                    	ss.RemoveAt(ss.Length - 1);
                    	// Backspace, space, backspace overwrites the last asterisk and leaves the
                    	// cursor on it.
                    	Console.Write("\b \b");
                    }
            	}
            	else
            	{
                	// Any other key, even one without a printable character, is stored and echoed
                	// as an asterisk.
                	ss.AppendChar(key.KeyChar);
                	Console.Write("*");
            	}
	    	}

			Console.WriteLine("");

			// need a string not a SecureString

        	return new NetworkCredential(string.Empty, ss).Password;
		}

		/// <summary>
		/// The default only appears in the prompt; the caller maps -1 to its own default.
		/// </summary>
		private static int getPortNumber(int defaultPort = 9442)
		{
			int port = 0;
			Console.Write(string.Format("Port [{0}]? ", defaultPort));
			string r = Console.ReadLine();
			if (r == "")
				return -1;
			if (int.TryParse(r, out port))
				return port;
			return 0;
		}
		
	}
}
