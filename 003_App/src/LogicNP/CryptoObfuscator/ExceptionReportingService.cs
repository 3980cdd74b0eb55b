/*
 * Web service that stores exception reports as files, with one directory per project id under a
 * configurable save path. Each web method wraps a virtual On* method, catches its exceptions,
 * optionally logs them to a file, and returns a status string taken from StringTable. All report
 * paths go through GetReportPath. GetReportPath expands the root placeholder with ResolveSavePath
 * and uses CombineWithin to reject segments that resolve outside their base.
 * GetExceptionReportInfoFromData decodes a report's flag header and its XML body, which may be
 * deflated, into an ExceptionReportInfo.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Security.Cryptography;

namespace LogicNP.CryptoObfuscator
{
	[WebService(Namespace = "http://www.reports-service.example/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	public class ExceptionReportingService : System.Web.Services.WebService
	{
        internal const string ExceptionMarker = "##exception:";
        /// <summary>
        /// Built from two string-table entries; ResolveSavePath later replaces entry 1 inside it
        /// with the application root.
        /// </summary>
        internal string ReportsDirectory = Path.Combine(global::App.StringTable.GetString(290), global::App.StringTable.GetString(343));
        internal bool LogExceptionsEnabled = true;


        [WebMethod(Description = "")]
        public string UploadReport(string data, string projectid)
        {
            // Uses a fresh GUID, formatted by table entry 38, plus ReportExtension as the report
            // id; the bool result is returned as "True" or "False".
            return this.OnUploadReportEx(data, Guid.NewGuid().ToString(global::App.StringTable.GetString(38)) + ReportExtension, projectid).ToString();
        }

        internal static string ReportExtension = global::App.StringTable.GetString(199);

        public string ExceptionReportsSavePath
		{
			get { return ReportsDirectory; }
			set { ReportsDirectory = value; }
		}

        

        [Obsolete("Use the OnUploadReportEx method instead.")]
        public virtual bool OnUploadReport(string data, string projectid)
        {
            return this.OnUploadReportEx(data, Guid.NewGuid().ToString(global::App.StringTable.GetString(38)) + ReportExtension, projectid);
        }

        public virtual bool OnUploadReportEx(string data, string reportid, string projectid)
		{
			try
			{
                // Resolving the path first creates the project directory even if the data then
                // fails Base64 decoding.
                string path = GetReportPath(reportid, projectid);
				
				byte[] b = Convert.FromBase64String(data);
				// FileMode.Create overwrites an existing report with the same id.
				using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					output.Write(b, 0, b.Length);
				}
			}
			catch (Exception ex)
			{
				// Errors from logging are suppressed so the caller still gets false.
				try { if (LogExceptionsEnabled) LogException(ex); }
				catch { }

				return false;
			}

			return true;
		}

        public global::CryptoObfuscator.ExceptionReportInfo GetExceptionReportInfoFromData(string data, string id)
        {
            return GetExceptionReportInfoFromBinary(Convert.FromBase64String(data), id);
        }

		/// <summary>
		/// Bytes 0–3 are flags and the rest is XML; the Write flag means the XML is deflated.
		/// </summary>
		global::CryptoObfuscator.ExceptionReportInfo GetExceptionReportInfoFromBinary(byte[] data, string id)
		{
            int dataIndex = 0;
            global::App.PackedFlags flags = global::App.PayloadParser.ReadHeader(data, ref dataIndex);

            System.IO.Stream stream = new MemoryStream(data, dataIndex, data.Length - dataIndex, false);

            if (flags.HasFlag(global::App.FeatureFlags.Write)) // DeflateStream
                stream = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress);
			
			global::CryptoObfuscator.ExceptionReportInfo info = new global::CryptoObfuscator.ExceptionReportInfo();

			XmlDocument doc = new XmlDocument();
			// With no resolver, loading never fetches external DTDs or entities.
			doc.XmlResolver = null;

            doc.Load(stream);
            stream.Close();

            string exceptionType = global::App.PayloadParser.GetXmlString(doc.DocumentElement, global::App.StringTable.GetString(41), string.Empty);
            string version = global::App.PayloadParser.GetXmlString(doc.DocumentElement, global::App.StringTable.GetString(60), string.Empty);

            XmlNode rootElement = doc.DocumentElement;
            // A missing or bad time attribute falls back to the current UTC time; ticks read as
            // Unspecified are treated as UTC by ToLocalTime.
            info.TimeValue = global::App.PayloadParser.GetXmlDate(rootElement, global::App.StringTable.GetString(75), DateTime.UtcNow);
            info.TimeValue = info.TimeValue.ToLocalTime();
            
            info.BuildIdValue = version;

            info.ProjectName = global::App.PayloadParser.GetXmlString(rootElement, global::App.StringTable.GetString(84), "");

			info.ReportId = id;

            // If the selected child node is absent, MessageValue and ExceptionTypeValue stay null.
            XmlNode exceptionRootElement = rootElement.SelectSingleNode(global::App.StringTable.GetString(105));
			if (exceptionRootElement != null)
			{
                info.MessageValue = global::App.PayloadParser.GetXmlString(exceptionRootElement, global::App.StringTable.GetString(124), string.Empty);
                info.ExceptionTypeValue = global::App.PayloadParser.GetXmlString(exceptionRootElement, global::App.StringTable.GetString(139), string.Empty);
			}

			return info;
		}

		/// <summary>
		/// Both projectid and id pass through CombineWithin, and the project directory is created
		/// as a side effect.
		/// </summary>
		string GetReportPath(string id, string projectid)
		{
			string path = ResolveSavePath(ReportsDirectory);

			path = CombineWithin(path, projectid);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			return CombineWithin(path, id);
		}

		/// <summary>
		/// Throws UnauthorizedAccessException unless the full combined path lies inside the base or
		/// equals it. Example: base "C:\r" with name "..\x" resolves to "C:\x" and throws, while
		/// name "p" gives "C:\r\p". A rooted name replaces the base in Path.Combine and is checked
		/// the same way.
		/// </summary>
		private static string CombineWithin(string basePath, string name)
		{
			string combined = Path.Combine(basePath, name);
			char sep = Path.DirectorySeparatorChar;
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
			string combinedFull = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
			// The trailing separator keeps a sibling such as "C:\r2" from matching the base
			// "C:\r".
			string prefix = baseFull.EndsWith(sep.ToString()) ? baseFull : baseFull + sep;
			// The second test accepts names like "." that resolve to the base itself.
			if (!combinedFull.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
				&& !string.Equals(combinedFull.TrimEnd(sep), baseFull.TrimEnd(sep), StringComparison.OrdinalIgnoreCase))
				throw new UnauthorizedAccessException();
			return combined;
		}

		internal static string ResolveSavePath(string path)
		{
			char DelimiterChar = System.IO.Path.DirectorySeparatorChar;
			string szDelimiter = new string(DelimiterChar, 1);
			// The trailing separator lets the substituted root join the segments that follow it.
			string szRootDir = HttpRuntime.AppDomainAppPath;
			if (!szRootDir.EndsWith(szDelimiter))
				szRootDir += szDelimiter;

			path = path.Replace(global::App.StringTable.GetString(1), szRootDir);

			return path;
		}

		[WebMethod(Description = "")]
		public string GetReport(string id, string projectid)
		{
			string reportContent = "";

			try
			{
				reportContent = this.OnGetReport(id, projectid);
			}
			catch (Exception ex)
			{
                // Errors are returned as table entry 148 followed by the exception message.
                reportContent = global::App.StringTable.GetString(148) + ex.Message;

				try { if (LogExceptionsEnabled) LogException(ex); }
				catch { }
			}

			return reportContent;
		}

		public virtual string OnGetReport(string reportid, string projectid)
		{
            string path = GetReportPath(reportid, projectid);

			using (FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				byte[] content = new byte[input.Length];
				// The whole file is returned as one Base64 string.
				input.Read(content, 0, content.Length);
				
				return Convert.ToBase64String(content);
			}
		}

		[WebMethod(Description = "")]
		public string GetReportIDs(string projectid)
		{
			string strReportIDs = "";

			try
			{
				IEnumerable<string> reportIDs = this.OnGetReportIDs(projectid);
				if (reportIDs != null)
				{
					StringBuilder sb = new StringBuilder();

					// Each name is followed by table entry 173, so a non-empty list ends with the
					// separator; a null list returns an empty string.
					foreach (string file in reportIDs)
					{
						sb.Append(Path.GetFileName(file));
                        sb.Append(global::App.StringTable.GetString(173));
					}

					strReportIDs = sb.ToString();
				}
			}
			catch (Exception ex)
			{
                strReportIDs = global::App.StringTable.GetString(148) + ex.Message;

				try { if (LogExceptionsEnabled) LogException(ex); }
				catch { }
			}

			return strReportIDs;
		}

		public virtual IEnumerable<string> OnGetReportIDs(string projectid)
		{
            string path = ResolveSavePath(ReportsDirectory);

			path = CombineWithin(path, projectid);
			if (Directory.Exists(path))
			{
                // Matches only files directly in the project directory whose names fit the pattern
                // from entry 176 plus ReportExtension.
                string[] files = Directory.GetFiles(path, global::App.StringTable.GetString(176) + ReportExtension);
                if (files != null)
                {
                    for (int i = 0; i < files.Length; ++i)
                        files[i] = Path.GetFileName(files[i]);
                    return files;
                }
			}

			// A project directory that does not exist gives null.
			return null;
		}

		[WebMethod(Description = "")]
		public string DeleteReport(string id, string projectid)
		{
			try
			{
				this.OnDeleteReport(id, projectid);
                // Entry 179 means success and entry 188 means failure.
                return global::App.StringTable.GetString(179);
			}
			catch (Exception ex)
			{
				try { if (LogExceptionsEnabled) LogException(ex); }
				catch { }

			}

            return global::App.StringTable.GetString(188);
		}

		public virtual void OnDeleteReport(string reportid, string projectid)
		{
            string path = GetReportPath(reportid, projectid);

			// File.Delete does not throw for a missing file, so deleting an unknown id still
			// reports success.
			File.Delete(path);
		}

		[WebMethod(Description = "")]
		public string PingService(string projectid)
		{
            string strStatus = global::App.StringTable.GetString(179);

			try
			{
				// Checks write access by creating and deleting an empty file; this also creates
				// the project directory.
				string path = GetReportPath(Guid.NewGuid().ToString(global::App.StringTable.GetString(38)) + ReportExtension, projectid);
				using (FileStream fs = new FileStream(path, FileMode.Create)) { }

				File.Delete(path);
			}
			catch (Exception ex)
			{
                strStatus = global::App.StringTable.GetString(148) + ex.Message;

				try { if (LogExceptionsEnabled) LogException(ex); }
				catch { }
			}

			return strStatus;
		}
		
		public bool LogExceptions
		{
			get { return LogExceptionsEnabled; }
			set { LogExceptionsEnabled = value; }
		}

		public static void LogException(Exception ex)
		{
            try
            {
                // The name is built from entries 208, 229 and 264 around the current local time,
                // so two logs with the same timestamp overwrite each other.
                string fname = global::App.StringTable.GetString(208)
                     + DateTime.Now.ToString(global::App.StringTable.GetString(229)) + global::App.StringTable.GetString(264);
                // The file goes in a subdirectory (entry 273) of the application base directory;
                // any failure, such as a missing directory, is swallowed.
                using (StreamWriter sw = File.CreateText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(global::App.StringTable.GetString(273), fname))))
                {
                    sw.Write(ex.ToString());
                }
            }
            catch { }
		}

		public static string MakePortablePath(string path)
		{
			// Only backslashes are replaced, so on Windows the path comes back unchanged.
			return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
		}
	}
}
