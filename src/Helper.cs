/*
 * Fetches the update site's version.txt and, if it names a version newer than this assembly,
 * downloads update.zip, extracts it with the given key over the program directory, deletes it and
 * closes Login. Every touch of Login goes through Invoke, so this can run off the window's thread.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
namespace tbkey
{
    /// <summary>
    /// 自动更新：更新网站上的版本比本程序新时，下载更新包并解压到程序目录
    /// </summary>
    public class Helper
    {
        public void CheckUpgrade(string url, string key, Login login)
        {
            try
            {
                WebClient webClient = new WebClient();
                // Any download or parse failure lands in the empty catch and counts as no update.
                Version version = new Version(webClient.DownloadString("http://" + url + "/version.txt").Trim());
                if (version > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    string dir = AppDomain.CurrentDomain.BaseDirectory;
                    string zip = Path.Combine(dir, "update.zip");
                    webClient.DownloadProgressChanged += (s, e) => login.Invoke((MethodInvoker)(() => login.progressBar1.Value = e.ProgressPercentage));
                    // Wait blocks until the file is complete; a failed download throws here,
                    // before extraction.
                    webClient.DownloadFileTaskAsync("http://" + url + "/update.zip", zip).Wait();
                    new FastZip { Password = key }.ExtractZip(zip, dir, null);
                    File.Delete(zip);
                    login.Invoke((MethodInvoker)(() =>
                    {
                        MessageBox.Show("程序已更新到 " + version + " 版，请重新启动", "提示");
                        login.Close();
                    }));
                    // Returning skips hiding label2, as Login is already closed.
                    return;
                }
            }
            catch (Exception)
            {
            }
            login.Invoke((MethodInvoker)(() => login.label2.Visible = false));
        }
    }
}
