/*
 * Writes timestamped text lines to a Unicode log file and formats exception details into framed
 * blocks. SetPath must run first: it sets _filePath, which WriteLine(string) and the WriteError
 * overloads depend on. SetPath also deletes the old log when it is too big. Every write opens a
 * StreamWriter in append mode, writes one "[HH:mm:ss] text" line, then flushes and closes it, so
 * no file handle stays open between calls. Single writes are serialized on csLog. The two
 * exception overloads also hold synch for a whole block, so their blocks do not interleave with
 * each other.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using eswrapper.ExchangeWebServices;

namespace eswrapper
{
    public class Logger
    {
        static private string synch = "synch";
        /// <summary>
        /// Stays null until SetPath succeeds, and WriteLine(string) passes it straight to the
        /// StreamWriter constructor.
        /// </summary>
        static private string _filePath = null;

        static private string lofFileName = "eswlog.log";
        /// <summary>
        /// 20971520 * 10 = 209715200 bytes. The size is checked only inside SetPath, so the file
        /// can grow past this limit until SetPath is called again.
        /// </summary>
        static private int logSize = 20971520 * 10; //200MB
        /// <summary>
        /// Guards every file open and write, so that two threads never append to the log at the
        /// same moment.
        /// </summary>
        static private object csLog = new object();

        static public void SetPath(string path)
        {
            try
            {
                string fullPath = Path.Combine(path, lofFileName);

                //检查容量
                FileInfo fi = new FileInfo(fullPath);
                // A file over the limit is deleted outright, not trimmed, so all earlier entries
                // are lost.
                if (fi.Exists && fi.Length > logSize)
                    File.Delete(fullPath);
                _filePath = fullPath;
            }
            catch (Exception ex)

            {
                // On a bad or inaccessible path, the error goes only to Trace and _filePath keeps
                // whatever value it had before.
                Trace.WriteLine(ex);
            }
        }


        /// <summary>
        /// Writes a framed block of type, source, message, target site and full ToString output.
        /// Any exception thrown while writing is swallowed.
        /// </summary>
        static public void WriteError(Exception ex)
        {
            lock (synch)
            {
                try
                {
                    WriteLine("---------------------------------[ERROR INFO]-------------------------------------------------");
                    WriteLine(
                        DateTime.Now.ToString()
                        );
                    string msg = "Exception Type: " + ex.GetType().ToString();
                    WriteLine(msg);
                    msg = "Source: " + ex.Source.ToString();
                    WriteLine(msg);
                    msg = "Message: " + ex.Message;
                    WriteLine(msg);
                    msg = "Target Site: " + ex.TargetSite;
                    WriteLine(msg);
                    WriteLine(ex.ToString());

                    WriteLine("----------------------------------------------------------------------------------------------");
                }
                catch (Exception)
                {
                }
            }
        }

        static public void WriteError(Exception ex, string xml)
        {
            // The tag contents are cut out by string search. For example,
            // "<ItemPathFull>/Inbox</ItemPathFull>" puts beg just after the opening tag and end at
            // the closing tag, which yields "/Inbox".
            int beg = xml.IndexOf("<ItemPathFull>") + "<ItemPathFull>".Length;
            int end = xml.IndexOf("</ItemPathFull>", beg);
            string itemPathFull = "ItemPathFull: " + xml.Substring(beg, end - beg);

            beg = xml.IndexOf("<ItemClassType>") + "<ItemClassType>".Length;
            end = xml.IndexOf("</ItemClassType>", beg);
            string itemClassType = "ItemClassType: " + xml.Substring(beg, end - beg);

            lock (synch)
            {
                try
                {
                    WriteLine("------------------------------[EXPORT ERROR INFO]---------------------------------------------");
                    WriteLine(
                        DateTime.Now.ToString()
                        );
                    WriteLine(itemPathFull);
                    WriteLine(itemClassType);
                    
                    string msg = "Exception Type: " + ex.GetType().ToString();
                    WriteLine(msg);
                    msg = "Source: " + ex.Source.ToString();
                    WriteLine(msg);
                    msg = "Message: " + ex.Message;
                    WriteLine(msg);
                    msg = "Target Site: " + ex.TargetSite;
                    WriteLine(msg);
                    WriteLine(ex.ToString());

                    WriteLine("----------------------------------------------------------------------------------------------");
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Locks csLog, which WriteLine takes again on the same thread. This is allowed because
        /// Monitor locks are reentrant, and it keeps the folder name and the message on adjacent
        /// lines.
        /// </summary>
        static public void WriteError(FolderType item , string msg)
        {
            lock (csLog)
            {
                WriteLine("Folder Name: " + item.DisplayName);
                WriteLine(msg);
            }

        }
        /// <summary>
        /// Appends to the given file rather than to _filePath, using the same timestamp format and
        /// the same lock.
        /// </summary>
        static public void WriteLine(string str , string filepath)
        {
            lock (csLog)
            {
                StreamWriter m_log = new StreamWriter(filepath, true, Encoding.Unicode);
                WriteLine(m_log, str);
            }

        }
        static public void WriteLine(string str)
        {
            lock (csLog)
            {
                StreamWriter m_log = new StreamWriter(_filePath, true, Encoding.Unicode);
                WriteLine(m_log, str);
            }
        }

        public static void WriteInputXML(string xml, int maxLength = 512)
        {
            // Limits below 128 fall back to 512. For example, maxLength 64 becomes 512, so a
            // 1000-character XML string logs only its first 512 characters.
            if (maxLength < 128)
                maxLength = 512;
            WriteLine("============================ Input XML ============================");

            WriteLine(xml.Length > maxLength ? xml.Substring(0, maxLength) : xml.Substring(0, xml.Length));
            WriteLine("===================================================================");
        }

        /// <summary>
        /// Takes ownership of m_log. The finally block flushes and closes it even when the write
        /// throws, and the catch discards that failure.
        /// </summary>
        static private void WriteLine(StreamWriter m_log, string str)
        {
            try
            {
                m_log.WriteLine(string.Format("[{0}] {1}", DateTime.Now.ToString("HH:mm:ss"), str));
            }
            catch (Exception)
            {
            }
            finally
            {
                m_log.Flush();
                m_log.Close();
            }

        }



    }
}
