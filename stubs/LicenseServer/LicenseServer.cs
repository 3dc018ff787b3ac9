// Stand-in for the licence server the program's Licensing.LicenseManager posts activation and
// deactivation requests to. It listens on 127.0.0.1 (port from the first argument, default 8731, the
// port of the program's LicenseServerAddress setting) and refuses every request: each answer is the
// program's reply format, "random,0,reason,random" encrypted with the program's transport key and IV,
// with a refusal reason in the third field. It never grants anything.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace LicenseServer
{
	public static class Program
	{
		public const string Refusal = "This licence server grants no licences: request refused.";

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Licence server stand-in refusing all requests on port " + port);
			Random random = new Random();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				// The request body is read and ignored: the answer is a refusal whatever it asks.
				context.Request.InputStream.CopyTo(Stream.Null);
				byte[] reply = Encrypt(random.Next() + ",0," + Refusal + "," + random.Next());
				context.Response.ContentType = "text/plain; charset=us-ascii";
				context.Response.ContentLength64 = reply.Length;
				context.Response.OutputStream.Write(reply, 0, reply.Length);
				context.Response.Close();
			}
		}

		/// <summary>Encrypts as the program decrypts: AES (Rijndael) with the program's placeholder key and IV.</summary>
		private static byte[] Encrypt(string text)
		{
			using (RijndaelManaged aes = new RijndaelManaged())
			{
				aes.IV = Encoding.ASCII.GetBytes("IV-PLACEHOLDER!!");
				aes.Key = Encoding.ASCII.GetBytes("KEY-PLACEHOLDER-KEY-PLACEHOLDER!");
				byte[] data = Encoding.Default.GetBytes(text);
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					return encryptor.TransformFinalBlock(data, 0, data.Length);
				}
			}
		}
	}
}
