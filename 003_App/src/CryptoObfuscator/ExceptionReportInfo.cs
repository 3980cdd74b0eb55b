/*
 * Holds the values parsed from one exception report. The reporting service sets the internal
 * fields directly, and callers read four of them through get-only properties.
 */
using System;

namespace CryptoObfuscator
{
	public class ExceptionReportInfo
	{
		internal string ExceptionTypeValue;
		internal string ReportId;
		/// <summary>
		/// The parser stores this already converted to local time.
		/// </summary>
		internal DateTime TimeValue;
		internal string MessageValue;
		internal string BuildIdValue;
		internal string ProjectName;
		internal bool IsUnhandled;
		internal global::App.Phase Category;

        public ExceptionReportInfo()
        {
        }

		public string ExceptionType 
		{ 
			get { return ExceptionTypeValue; } 
		}
		public DateTime Time 
		{ 
			get { return TimeValue; } 
		}
		public string Message 
		{ 
			get { return MessageValue; } 
		}		
		public string BuildID 
		{ 
			get { return BuildIdValue; } 
		}
	}
}
