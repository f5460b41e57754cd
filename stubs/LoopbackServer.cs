// Shared by the HTTP stand-ins (stubs/Cimc, stubs/Download): answers requests on a loopback address
// on a background thread until it is disposed.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        protected LoopbackServer(string prefix, AuthenticationSchemes authentication)
        {
            listener.AuthenticationSchemes = authentication;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Answers one request; an exception answers 500 with its message.</summary>
        protected abstract void Answer(HttpListenerContext context);

        protected static void Write(HttpListenerResponse response, byte[] body)
        {
            response.OutputStream.Write(body, 0, body.Length);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception exception)
                {
                    context.Response.StatusCode = 500;
                    Write(context.Response, Encoding.UTF8.GetBytes(exception.Message));
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
