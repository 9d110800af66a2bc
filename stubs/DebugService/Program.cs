// Stand-in for the report web service at http://debug.example/debug.asmx, the maker's server,
// which can't be had here. Started as "mono DebugService.exe <port> <file>", it takes the SOAP 1.1
// DebugInfo call for any host and path, appends the six fields to <file>, prints them and answers
// with an empty DebugInfoResponse; any other SOAPAction gets a SOAP fault (HTTP 500).
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace DebugService
{
	class Program
	{
		const string Ns = "http://dalmemex.de/webservices/";
		static readonly string[] Fields = { "ProgName", "ProgVersion", "ProgLizenz", "ProgComputer", "ExMessage", "exStackTrace" };

		static void Main(string[] args)
		{
			HttpListener listener = new HttpListener();
			// The library's call arrives through the web proxy setting as "POST http://debug.example/debug.asmx".
			listener.Prefixes.Add("http://*:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("DebugService listening on port " + args[0]);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string body;
				try
				{
					string action = context.Request.Headers["SOAPAction"];
					if (action == null || action.Trim('"') != Ns + "DebugInfo")
					{
						throw new InvalidOperationException("Unknown SOAPAction: " + action);
					}
					XmlDocument request = new XmlDocument();
					request.Load(context.Request.InputStream);
					XmlElement call = (XmlElement)request.GetElementsByTagName("DebugInfo", Ns)[0];
					StringBuilder report = new StringBuilder();
					foreach (string field in Fields)
					{
						XmlElement value = call[field, Ns];
						report.Append(field + ": " + (value == null ? string.Empty : value.InnerText) + "\n");
					}
					report.Append("\n");
					File.AppendAllText(args[1], report.ToString());
					Console.Write(report);
					body = "<DebugInfoResponse xmlns=\"" + Ns + "\" />";
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					body = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
				}
				byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
				context.Response.ContentType = "text/xml; charset=utf-8";
				// A chunked answer does not parse through the proxy, so the length is set.
				context.Response.ContentLength64 = answer.Length;
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}
	}
}
