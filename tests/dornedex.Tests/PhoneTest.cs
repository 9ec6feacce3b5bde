using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Http;
using dornedex.Server;
using Phone;
using Xunit;

// The app's statics (App.path, App.configViewModel, ...) are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dornedex.Tests
{
    /// <summary>
    /// Each test: the server stand-in hosted in-process and reached through the proxy setting, a
    /// clean isolated store, and the app started on the stand-in phone as the phone starts it.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        protected readonly StandInServer server = new StandInServer();
        protected Device phone;
        string dataCopy;

        protected PhoneTest()
        {
            server.Start();
            WebRequest.DefaultWebProxy = server.Proxy;
            HttpClient.DefaultProxy = server.Proxy;
            CleanStore();
            phone = Device.Start();
        }

        /// <summary>Starts the app and opens the given sample app from SetID.</summary>
        protected string Open(string appId)
        {
            phone.Do("type textBox1 " + appId);
            return phone.Do("click button1");
        }

        /// <summary>
        /// A second server, on a copy of the data that change alters, and the app pointed at it.
        /// </summary>
        protected StandInServer ServerWith(Action<string> change)
        {
            dataCopy = Path.Combine(Path.GetTempPath(), "dornedex-data-" + Path.GetRandomFileName());
            foreach (string file in Directory.GetFiles(server.DataDirectory, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(dataCopy, Path.GetRelativePath(server.DataDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            change(dataCopy);
            var other = new StandInServer(dataCopy);
            other.Start();
            WebRequest.DefaultWebProxy = other.Proxy;
            HttpClient.DefaultProxy = other.Proxy;
            return other;
        }

        protected static void CleanStore()
        {
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (string file in isf.GetFileNames("*")) isf.DeleteFile(file);
            foreach (string dir in isf.GetDirectoryNames("*"))
            {
                foreach (string file in isf.GetFileNames(dir + "/*")) isf.DeleteFile(dir + "/" + file);
                isf.DeleteDirectory(dir);
            }
        }

        public void Dispose()
        {
            server.Dispose();
            CleanStore();
            if (dataCopy != null) Directory.Delete(dataCopy, true);
        }
    }
}
