using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Dalmemex
{
	class IrcDebug : IDisposable
	{
		private NetworkStream _stream;
		private TcpClient    _irc;
		private StreamReader _reader;
		private StreamWriter _writer;
		private string       _Channel;
		private string		 _Server;
		/// <summary>Lines are written from the caller, the ping and the reading thread</summary>
		private object       _writeLock = new object();
        
		
		Thread _pingThread;
		Thread _readThread;
		
		public IrcDebug(string strServer, int iPort, string Channel, string BotName)
		{
			_Server  = strServer;
			_Channel = Channel;
			string IRCUser = "USER " + BotName + "  0 * :Dalmemex IRC Debug Bot";
			//Sets up a communcations channel to the server
			_irc    = new TcpClient(strServer, iPort);
			//Obtains a communications stream for reading.
			_stream = _irc.GetStream();
			//Sets a line reader onto the data stream.
			_reader = new StreamReader(_stream);
			//Sets a stream writer to the data stream.
			_writer = new StreamWriter(_stream);
			//Sends IRC default processing header information.
			_writer.WriteLine(IRCUser);
			_writer.Flush();
			//Sends the nickname identifier
			_writer.WriteLine("NICK " + BotName);
			_writer.Flush();
			//Now monitor your input for various processing purposes
			string inputData;
			string[] inputs;
			bool fConnectMade = false;
			int NickCount = 0;
			// Blocks the constructor until the server accepts the registration, so the channel is
			// joined and notices are sent only after that; a closed connection throws instead.
			while (!fConnectMade)
			{
				while ((inputData = _reader.ReadLine()) != null)
				{
					//Now process this input correctly
					if (inputData.Length > 0)
					{
						// The reply code is the second space-separated field, after the server
						// prefix.
						inputs = inputData.Split(' ');
						// A PING is answered with its own argument, else the server drops the
						// connection.
						if (inputs[0] == "PING")
						{
							_writer.WriteLine("PONG" + inputData.Substring(4));
							_writer.Flush();
						}
						//If the nickname is invalid, try with a different one
						else if (inputs[1] == "433")
						{
							// Reply 433 means the nickname is taken; each retry appends the next
							// number, so a taken "Bot" becomes "Bot0", then "Bot1".
							_writer.WriteLine("NICK " + BotName + NickCount++);
							_writer.Flush();
							break;
						}
						else if (inputs[1] == "001")
						{
							// Reply 001 is the server's welcome.
							fConnectMade = true;
							break;
						}
					}
				}
				// ReadLine returns null once the server has closed the connection.
				if (inputData == null)
				{
					Dispose();
					throw new IOException("IRC server closed the connection");
				}
			}
			//Join the IRC channel once the connection is made
			_writer.WriteLine("JOIN " + Channel);
			_writer.Flush();
			//Start the ping thread off, used to keep connection alive!
			_pingThread = new Thread(new ThreadStart(SendPing));
			_pingThread.Start();
			_readThread = new Thread(new ThreadStart(ReadMessages));
			_readThread.Start();
			// Both threads are foreground threads and keep the process alive, so Dispose is hooked
			// to application exit to abort them.
			Application.ApplicationExit += new EventHandler(this.AppExit);
		}
		private void ReadMessages()
		{
			try
			{
				string inputData;
				while ((inputData = _reader.ReadLine()) != null)
				{
					if (inputData.StartsWith("PING"))
					{
						lock (_writeLock)
						{
							_writer.WriteLine("PONG" + inputData.Substring(4));
							_writer.Flush();
						}
					}
				}
			}
			catch
			{
			}
		}
		private void AppExit(object o, System.EventArgs e)
		{
			Dispose();		
		}
		~IrcDebug()
		{
			Dispose();
		}
		public void WriteMessage(string strMessage)
		{
			try
			{
				//Sends a correctly formatted NOTICE to the channel defined for the instantiation of this class.
				lock (_writeLock)
				{
					_writer.WriteLine("NOTICE " + _Channel + " :" + strMessage);
					_writer.Flush();
				}
			}
			catch (Exception e)
			{
				throw new Exception("IRCBot Error:" + e.Message);
			}
		}

		public void SendPing()
		{
			//Sends a regular ping, helps to support some clients connections

			try
			{
				while (true)
				{
					lock (_writeLock)
					{
						_writer.WriteLine("PING : " + _Server);
						_writer.Flush();
					}
					// One ping every 15 seconds.
					Thread.Sleep(15000);
				}
			}
			catch
			{
			}
		}
		public void Dispose()
		{
			Application.ApplicationExit -= new EventHandler(this.AppExit);
			// Threads are stopped before the streams close, and each field is nulled so later
			// calls from the finalizer or exit handler skip it.
			if (_pingThread != null)
			{
				//Stop the ping thread
				_pingThread.Abort();	
				_pingThread = null;
			}
			if (_readThread != null)
			{
				//Stop the reading thread
				_readThread.Abort();	
				_readThread = null;
			}
			if (_writer != null)
			{
				//Close the StreamWriter
				_writer.Close();
				_writer = null;
			}
			if (_reader != null)
			{
				//Close the StreamReader
				_reader.Close();
				_reader = null;
			}
			if (_irc != null)
			{
				//Close the Sockets
				_irc.Close();
				_irc    = null;
			}
			if (_stream != null)
			{
				//Dispose of the NetworkStream
				_stream.Close();
				_stream = null;
			}
		}
	}
}
