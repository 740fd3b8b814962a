/*
 * Checks a remote versions file against a local one and, when asked, downloads and installs two
 * zip packages: one for the GUI and one for the codecs. The constructor runs loadVersions, which
 * sets updatesGui, updatesCodec and the status label, and keeps the remote version strings for
 * later. Pressing start chains asynchronous downloads, and each completion handler starts the next
 * step. The order is GUI zip, codec zip, extraction, deletion of the temp folder, then
 * saveVersions. The handlers share workProgress, startDate and the version strings, and a failed
 * download ends the chain through downloadFailed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Xml;
using Ionic.Zip;

namespace updater_x264gui
{
    public partial class Mainform : Form
    {
        int i = 0;
        /// <summary>
        /// Set only by loadVersions. When both stay false, startUpdate asks for confirmation before
        /// overwriting anyway.
        /// </summary>
        bool updatesGui, updatesCodec;
        /// <summary>
        /// Paired with dst_path by index: entry 0 is the GUI package, which is extracted into the
        /// application folder, and entry 1 is the codec package, which is extracted into codecPath.
        /// </summary>
        string[] url = { "http://updates.example/programs/x264Gui_updates/x264Gui.zip", "http://updates.example/programs/x264Gui_updates/x264_codecs.zip" };
        string[] dst_path = { Path.Combine(Application.StartupPath, "temp\\x264Gui.zip"), Path.Combine(Application.StartupPath, "temp\\x264_codecs.zip") };
        /// <summary>
        /// True from Download until the chain ends in success or failure. While it is set,
        /// closeApp_Click asks before exiting.
        /// </summary>
        bool workProgress;
        /// <summary>
        /// Remote versions in colon form, built by loadVersions and written back by saveVersions.
        /// They stay empty if loadVersions throws before building them.
        /// </summary>
        string newGuiV = "", newCodecV = "";

        string tempPath = Path.Combine(Application.StartupPath, "temp");
        string codecPath = Path.Combine(Application.StartupPath, "codec");

        /// <summary>
        /// Reset when each file starts downloading, so DownloadProgress measures speed per file.
        /// </summary>
        private DateTime startDate = DateTime.Now;

        public Mainform()
        {
            InitializeComponent();
            this.Text = "Updater for x264Gui - v0.1 beta1";
            // Default text, which loadVersions replaces when it finds newer versions.
            updatesAvail.Text = "There are no updates available.";
            updatesAvail.ForeColor = Color.Green;
            workStatus.Text = "";
            progressFile.Text = "";
            // Runs synchronously, so the form appears only after the remote file has been fetched
            // or the attempt has failed.
            loadVersions();
        }

        private void startUpdate(object sender, EventArgs e)
        {
            // Both folders must exist before the downloads write into temp and extraction writes
            // into codec. CreateDirectory does nothing when a folder already exists.
            Directory.CreateDirectory(tempPath);
            Directory.CreateDirectory(codecPath);

            // Force path: with no newer versions found the user must confirm, and Cancel leaves
            // everything untouched.
            if (!updatesGui && !updatesCodec)
            {
                DialogResult dialog = MessageBox.Show("There are no updates available, if you continue\nyou'll overwrite the gui and the codecs.\nAre you sure?", "No updates available", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (dialog == DialogResult.OK)
                {
                    Download();
                }
            }
            else
            {
                Download();
            }
        }

        private void Download()
        {
            // Disabling the button keeps a second chain from starting while this one runs.
            startUpdateButton.Enabled = false;
            workProgress = true;
            downloadFile(url[0], dst_path[0]);
        }

        /// <summary>
        /// The url parameter hides the field of the same name. Only the first package is downloaded
        /// here, and downloadNext starts the second.
        /// </summary>
        private void downloadFile(string url, string dest_path)
        {
            startDate = DateTime.Now;
            workStatus.Text = "Downloading file 1 of 2...";
            WebClient webClient = new WebClient();
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgress);
            // The first file's completion starts the second download, which chains the steps.
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(downloadNext);
            // Returns at once. WebClient raises the progress and completion events through the
            // synchronization context captured here, the UI thread, so the handlers can update
            // controls directly.
            webClient.DownloadFileAsync(new Uri(url), dest_path);
        }
        private void downloadNext(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // Stops the chain when the first file failed, so the second download never starts.
            if (downloadFailed(e))
                return;
            startDate = DateTime.Now;
            workStatus.Text = "Downloading file 2 of 2...";
            WebClient webClient = new WebClient();
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgress);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(downloadCompleted);
            webClient.DownloadFileAsync(new Uri(url[1]), dst_path[1]);   
        }

        private void downloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (downloadFailed(e))
                return;
            // Both zips are now in the temp folder. Extraction runs synchronously on this thread.
            workStatus.Text = "Extracting the archives...";
            Decompress(); //Extraem zips
            workStatus.Text = "Extraction complete!";
            // Must follow Decompress, which reads both zips from this folder. The recursive delete
            // removes the zips as well.
            Directory.Delete(tempPath, true); //Eliminem la carpeta temp amb tot el seu interior
            progressFile.Text = "";
            startUpdateButton.Enabled = true;
            workProgress = false;
            // Records the remote versions as the local ones, so the next check compares against
            // what was just installed.
            saveVersions();
            updatesAvail.Text = "Update completed!";
        }

        /// <summary>
        /// Returns false when the download succeeded. Otherwise it puts the UI back in its idle
        /// state, shows the error text and returns true so the caller stops.
        /// </summary>
        private bool downloadFailed(AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
                return false;
            workStatus.Text = "";
            startUpdateButton.Enabled = true;
            workProgress = false;
            MessageBox.Show(e.Error.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return true;
        }

        //Progress get
        private void DownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            // The bar updates on every event, but the text below updates only after at least one
            // whole second has passed since startDate.
            progressBar.Value = e.ProgressPercentage;

            if ((DateTime.Now - startDate).TotalSeconds >= 1)
            {
                // Example: 2,048,000 bytes after 4 seconds gives 2000 KB / 4 = 500 KB/s. Integer
                // division truncates both the kilobytes and the elapsed seconds, and the
                // one-second check keeps the divisor at least 1.
                double kbPerSecond = (e.BytesReceived / 1024) / (long)(DateTime.Now - startDate).TotalSeconds;
                // Continuing the example with 5,120,000 bytes in total: the remaining 3,072,000
                // bytes are 3000 KB, and 3000 / 500 gives 6 seconds.
                double remainingTime = (e.TotalBytesToReceive - e.BytesReceived) / 1024 / kbPerSecond;
                string remainingTimeText = string.Empty;
                // Splits the seconds into units. 3725 seconds gives "1 hours, " and leaves 125,
                // then "2 minutes, " and leaves 5, then "5 seconds remaining".
                if (remainingTime > 3600)
                {
                    remainingTimeText += ((int)remainingTime / 3600).ToString("n0") + " hours, ";
                    remainingTime %= 3600;
                }


                if (remainingTime > 60)
                {
                    remainingTimeText += ((int)remainingTime / 60).ToString("n0") + " minutes, ";
                    remainingTime %= 60;
                }

                remainingTimeText += ((int)remainingTime).ToString("n0") + " seconds remaining";
                progressFile.Text = (e.BytesReceived / 1024).ToString("n0") + " kbytes received of " + (e.TotalBytesToReceive / 1024).ToString("n0") + ": " + e.ProgressPercentage.ToString() + "% at " + kbPerSecond.ToString("n0") + "kb/s - " + remainingTimeText;
            }
        }

        private void Decompress()
        {
            // Both packages overwrite existing files without asking. The using blocks close each
            // archive before downloadCompleted deletes the temp folder.
            using (ZipFile zip1 = ZipFile.Read(dst_path[0]))
            {
                foreach (ZipEntry e in zip1)
                {
                    e.Extract(Application.StartupPath, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            using (ZipFile zip1 = ZipFile.Read(dst_path[1]))
            {
                foreach (ZipEntry e in zip1)
                {
                    e.Extract(codecPath, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        private void closeApp_Click(object sender, EventArgs e)
        {
            // Asks for confirmation only while a download or extraction chain is running;
            // otherwise it exits at once.
            if (workProgress)
            {
                DialogResult dialog = MessageBox.Show("The update process is not ended, are you sure\nthat you want to close the application?", "Warning!", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (dialog == DialogResult.OK)
                {
                    Application.Exit();
                }
            }
            else
            {
                Application.Exit();
            }
        }

        private void loadVersions()
        {
            try
            {
                string remoteGUI, remoteCodec, force;
                XmlDocument xDoc2 = new XmlDocument();
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                // The remote file is read directly from the web with DTD processing ignored. Any
                // network, parse or missing-node error ends in the catch below.
                using (XmlReader reader = XmlReader.Create("http://updates.example/programs/x264Gui_updates/versions.xml", readerSettings))
                {
                    xDoc2.Load(reader);
                }

                // Only the first root/remote element counts. A missing element or attribute
                // throws, and the catch reports it.
                XmlNodeList nodes = xDoc2.SelectNodes("root/remote");
                remoteGUI = nodes.Item(0).Attributes["x264gui"].Value;
                remoteCodec = nodes.Item(0).Attributes["x264_codecs"].Value;
                force = nodes.Item(0).Attributes["force"].Value;

                string localGUI, localCodec;
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(Path.Combine(Application.StartupPath, "versions.xml"));

                XmlNodeList nodes2 = xDoc.SelectNodes("root/local");
                localGUI = nodes2.Item(0).Attributes["x264gui"].Value;
                localCodec = nodes2.Item(0).Attributes["x264_codecs"].Value;

                int codecRev = 0, codecVer = 0;
                int remote_main_guiV = 0, remote_sec_guiV = 0, remote_rel_guiV = 0;
                int local_main_guiV = 0, local_sec_guiV = 0, local_rel_guiV = 0;
                int localCodecRev = 0, localCodecVer = 0;

                // Codec versions have the form revision:version and are split at the first colon,
                // so "12:4" gives revision 12 and version 4. Without a colon both stay 0.
                for (int i = 0; i < remoteCodec.Length; i++)
                {
                    if (remoteCodec.Substring(i, 1) == ":")
                    {
                        codecRev = int.Parse(remoteCodec.Substring(0, i));
                        codecVer = int.Parse(remoteCodec.Substring(i + 1));
                        break;
                    }
                }

                for (int i = 0; i < localCodec.Length; i++)
                {
                    if (localCodec.Substring(i, 1) == ":")
                    {
                        localCodecRev = int.Parse(localCodec.Substring(0, i));
                        localCodecVer = int.Parse(localCodec.Substring(i + 1));
                        break;
                    }
                }

                // GUI versions have the form main:secondary:release. For "1:2:3" the first colon
                // is at index 1, which gives main 1 and, from "2:3", secondary 2. The next loop
                // starts after that colon, finds the one at index 3 and parses release 3. With one
                // colon the release stays 0, and with none all three stay 0.
                int remoteSep = 0;
                for (; remoteSep < remoteGUI.Length; remoteSep++)
                {
                    if (remoteGUI.Substring(remoteSep, 1) == ":")
                    {
                        remote_main_guiV = int.Parse(remoteGUI.Substring(0, remoteSep));
                        remote_sec_guiV = int.Parse(remoteGUI.Substring(remoteSep + 1).Split(':')[0]);
                        break;
                    }
                }
                for (int i = remoteSep + 1; i < remoteGUI.Length; i++)
                {
                    if (remoteGUI.Substring(i, 1) == ":")
                    {
                        remote_rel_guiV = int.Parse(remoteGUI.Substring(i + 1));
                        break;
                    }
                }

                // Same parsing, applied to the local GUI version.
                int localSep = 0;
                for (; localSep < localGUI.Length; localSep++)
                {
                    if (localGUI.Substring(localSep, 1) == ":")
                    {
                        local_main_guiV = int.Parse(localGUI.Substring(0, localSep));
                        local_sec_guiV = int.Parse(localGUI.Substring(localSep + 1).Split(':')[0]);
                        break;
                    }
                }
                for (int i = localSep + 1; i < localGUI.Length; i++)
                {
                    if (localGUI.Substring(i, 1) == ":")
                    {
                        local_rel_guiV = int.Parse(localGUI.Substring(i + 1));
                        break;
                    }
                }

                // Rebuilt with colons so that saveVersions writes a value this method can parse
                // again. The labels show dots instead.
                newGuiV = remote_main_guiV + ":" + remote_sec_guiV + ":" + remote_rel_guiV;
                newCodecV = codecRev + ":" + codecVer;

                // Compares revision first and then version, so a higher revision wins whatever the
                // version numbers are.
                if (codecRev > localCodecRev)
                    updatesCodec = true;
                else if (codecRev == localCodecRev && codecVer > localCodecVer)
                    updatesCodec = true;
                else
                    updatesCodec = false;

                // Compares main, then secondary, then release. If no branch matches, updatesGui
                // keeps its field default of false.
                if (remote_main_guiV > local_main_guiV)
                {
                    updatesGui = true;
                }
                else if (remote_main_guiV == local_main_guiV && remote_sec_guiV > local_sec_guiV)
                {
                    updatesGui = true;
                }
                else if (remote_main_guiV == local_main_guiV && remote_sec_guiV == local_sec_guiV && remote_rel_guiV > local_rel_guiV)
                {
                    updatesGui = true;
                }
                // Exact, case-sensitive match. When it holds, the GUI counts as updated whatever
                // the version comparison found.
                if (force == "true") //We overwrite the flag if the remote versions file forces it
                {
                    updatesGui = true;
                }

                // These checks run in sequence, so when both updates exist the combined message
                // below replaces the GUI-only one.
                if (updatesGui)
                {
                    updatesAvail.Text = "There is a new GUI version available ( " + remote_main_guiV + "." + remote_sec_guiV + "." + remote_rel_guiV + " ).";
                    updatesAvail.ForeColor = Color.Red;
                }
                if (updatesCodec && !updatesGui)
                {
                    updatesAvail.Text = "There is a new codec revision available ( " + codecRev + " v" + codecVer + ").";
                    updatesAvail.ForeColor = Color.Red;
                }
                if (updatesCodec && updatesGui)
                {
                    updatesAvail.Text = "There are new updates available (GUI v" + remote_main_guiV + "." + remote_sec_guiV + "." + remote_rel_guiV + " and codec rev " + codecRev + " v" + codecVer + ").";
                    updatesAvail.ForeColor = Color.Red;
                }
                // Marks the forced path, which startUpdate confirms with a warning.
                if (!updatesGui && !updatesCodec)
                {
                    startUpdateButton.Text = "Force update!";
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rewrites the local versions.xml from scratch in the root/local shape that loadVersions
        /// reads, replacing any existing file. Errors are shown rather than thrown.
        /// </summary>
        private void saveVersions()
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                XmlDeclaration header = xDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null);
                xDoc.AppendChild(header); //Creamos la declaracion del documento

                XmlElement root = xDoc.CreateElement("", "root", "");
                xDoc.AppendChild(root); ///Creamos el elemento root

                XmlNode versionNode = xDoc.CreateNode(XmlNodeType.Element, "local", null);
                XmlAttribute guiV = xDoc.CreateAttribute("x264gui");
                guiV.Value = newGuiV;
                XmlAttribute codecV = xDoc.CreateAttribute("x264_codecs");
                codecV.Value = newCodecV;
                versionNode.Attributes.Append(guiV);
                versionNode.Attributes.Append(codecV);
                root.AppendChild(versionNode);

                xDoc.Save(Application.StartupPath + "/versions.xml");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
