using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace App
{
	/// <summary>
	/// Throws unless this assembly carries the expected public key token and, when it was loaded
	/// from a file, passes strong-name signature verification.
	/// </summary>
	internal sealed class StrongNameVerifier
	{
		[DllImport("mscoree.dll", EntryPoint = "StrongNameSignatureVerificationEx", CharSet = CharSet.Unicode)]
		internal static extern bool StrongNameSignatureVerificationEx([MarshalAs(UnmanagedType.LPWStr)] string wszFilePath, [MarshalAs(UnmanagedType.U1)] bool fForceVerification, [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);

		private static bool IsMono()
		{
			return Type.GetType("Mono.Runtime") != null;
		}

		internal static void EnsureStrongName()
		{
			string publicKeyToken = "SjwKTGaLSLQ=";
			// Runtimes before 4 and Mono use the flat export. Version 4 and later go through the
			// CLR hosting interfaces instead.
			if (Environment.Version.Major < 4 || StrongNameVerifier.IsMono())
			{
				StrongNameVerifier.ValidateStrongName(publicKeyToken);
				return;
			}
			StrongNameVerifier.NativeVerifier.VerifyNativeSignature(publicKeyToken);
		}

		/// <summary>
		/// Any failure, including a token mismatch or bad Base64, is collected and rethrown as one
		/// exception that names the assembly, with the inner message appended.
		/// </summary>
		internal static void ValidateStrongName(string publicKeyToken)
		{
			Exception ex = null;
			bool verified = false;
			try
			{
				// A null or empty token skips the key comparison, leaving only the signature
				// check.
				if (publicKeyToken != null && publicKeyToken.Length > 0)
				{
					byte[] expectedToken = Convert.FromBase64String(publicKeyToken);
					if (expectedToken != null)
					{
						byte[] actualToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
						// Only as many bytes as the expected token holds are compared. If the
						// assembly yields fewer token bytes, indexing throws and the check counts
						// as failed.
						for (int i = 0; i < expectedToken.Length; i++)
						{
							if (expectedToken[i] != actualToken[i])
							{
								throw new Exception("Public key mistmatch");
							}
						}
					}
                }
                bool wasVerified = false;
                string location = Assembly.GetExecutingAssembly().Location;
                // An assembly loaded from bytes has no location and so no file to verify; it
                // passes.
                if (location == null || location.Length == 0)
                {
                    verified = true;
                }
                else
                {
                    // true forces verification. Both the return value and the out flag must be
                    // true.
                    bool returned = StrongNameVerifier.StrongNameSignatureVerificationEx(location, true, ref wasVerified);
                    verified = (wasVerified && returned);
                    if (!verified)
                    {
                        throw new Exception(string.Format("Verification via API failed. Verified = {0}, Return={1}, Location={2}", wasVerified, returned, location));
                    }
                }
			}
			catch (Exception ex2)
			{
				ex = ex2;
			}
			// verified stays false whenever an exception left the try block.
			if (!verified)
			{
				string message = "Strong name validation for the assembly '" + Assembly.GetExecutingAssembly().GetName().Name + "'  failed. Assembly not strong-named or is tampered. ";
				if (ex != null)
				{
					message += ex.Message;
				}
				throw new Exception(message);
			}
		}


		/// <summary>
		/// Reaches the strong-name interface through COM: metahost, then the runtime for the
		/// current version, then the strong-name host.
		/// </summary>
		private sealed class NativeVerifier
		{
			[DllImport("mscoree.dll", EntryPoint = "CLRCreateInstance")]
			private static extern int CLRCreateInstance(ref Guid clsid, ref Guid iid, ref IntPtr pInterface);

			/// <summary>
			/// These CLSIDs and IIDs must match the native definitions exactly, or the create and
			/// query calls fail.
			/// </summary>
			private static Guid CLSID_CLRStrongName = new Guid(3080391373u, 62925, 16539, 181, 165, 161, 98, 68, 97, 11, 146);

			private static Guid IID_ICLRStrongName = new Guid(2681814223u, 12928, 17297, 179, 169, 150, 225, 205, 231, 124, 141);

			private static Guid CLSID_CLRMetaHost = new Guid(2457868429u, 3726, 18535, 179, 12, 127, 168, 56, 132, 232, 222);

			private static Guid IID_ICLRMetaHost = new Guid(3543325598u, 47539, 16677, 130, 7, 161, 72, 132, 245, 50, 22);

			private static Guid IID_ICLRRuntimeInfo = new Guid(3174683090u, 47663, 18538, 137, 176, 180, 176, 203, 70, 104, 145);

			public NativeVerifier()
			{
			}

			/// <summary>
			/// Same contract as ValidateStrongName, but the file check goes through the hosting
			/// interfaces.
			/// </summary>
			internal static void VerifyNativeSignature(string publicKeyToken)
			{
				bool verified = false;
				Exception ex = null;
				try
				{
					if (publicKeyToken != null && publicKeyToken.Length > 0)
					{
						byte[] expectedToken = Convert.FromBase64String(publicKeyToken);
						if (expectedToken != null)
						{
							byte[] actualToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
							for (int i = 0; i < expectedToken.Length; i++)
							{
								if (expectedToken[i] != actualToken[i])
								{
									throw new Exception("Public Key mistmatch");
								}
							}
						}
					}
					string location = Assembly.GetExecutingAssembly().Location;
					if (location == null || location.Length == 0)
					{
						verified = true;
					}
					else
					{
						verified = StrongNameVerifier.NativeVerifier.VerifyStrongNameViaCLR(location);
						if (!verified)
						{
							throw new Exception("Verification via API failed.");
						}
					}
				}
				catch (Exception ex2)
				{
					ex = ex2;
				}
				if (!verified)
				{
					string message = "Strong name validation for the assembly '" + Assembly.GetExecutingAssembly().GetName().Name + "'  failed. Assembly not strong-named or is tampered. ";
					if (ex != null)
					{
						message += ex.Message;
					}
					throw new Exception(message);
				}
			}

            /// <summary>
            /// Returns false on any failed HRESULT or null pointer rather than throwing. Every COM
            /// object acquired is released in finally, even on an early false.
            /// </summary>
            private static bool VerifyStrongNameViaCLR(string execPath)
            {
                StrongNameVerifier.NativeVerifier.ICLRMetaHost clrmetaHost = null;
                StrongNameVerifier.NativeVerifier.ICLRRuntimeInfo clrruntimeInfo = null;
                StrongNameVerifier.NativeVerifier.ICLRStrongName clrstrongName = null;
                bool result;
                try
                {
                    IntPtr ptr = IntPtr.Zero;
                    int hr = StrongNameVerifier.NativeVerifier.CLRCreateInstance(ref StrongNameVerifier.NativeVerifier.CLSID_CLRMetaHost, ref StrongNameVerifier.NativeVerifier.IID_ICLRMetaHost, ref ptr);
                    if (hr != 0 || ptr == IntPtr.Zero)
                    {
                        result = false;
                    }
                    else
                    {
                        clrmetaHost = (Marshal.GetObjectForIUnknown(ptr) as StrongNameVerifier.NativeVerifier.ICLRMetaHost);
                        // The runtime callable wrapper holds its own reference, so the reference
                        // returned with the raw pointer is released at once.
                        Marshal.Release(ptr);
                        string version = Environment.Version.ToString();
                        // "4.0.30319.42000" becomes "v4.0.30319", the version form passed to
                        // GetRuntime.
                        version = "v" + version.Substring(0, version.LastIndexOf('.'));
                        ptr = IntPtr.Zero;
                        hr = clrmetaHost.GetRuntime(version, ref StrongNameVerifier.NativeVerifier.IID_ICLRRuntimeInfo, out ptr);
                        if (hr != 0 || ptr == IntPtr.Zero)
                        {
                            result = false;
                        }
                        else
                        {
                            clrruntimeInfo = (Marshal.GetObjectForIUnknown(ptr) as StrongNameVerifier.NativeVerifier.ICLRRuntimeInfo);
                            Marshal.Release(ptr);
                            ptr = IntPtr.Zero;
                            hr = clrruntimeInfo.GetInterface(ref StrongNameVerifier.NativeVerifier.CLSID_CLRStrongName, ref StrongNameVerifier.NativeVerifier.IID_ICLRStrongName, ref ptr);
                            if (hr != 0 || ptr == IntPtr.Zero)
                            {
                                result = false;
                            }
                            else
                            {
                                clrstrongName = (Marshal.GetObjectForIUnknown(ptr) as StrongNameVerifier.NativeVerifier.ICLRStrongName);
                                Marshal.Release(ptr);
                                byte wasVerified = 0;
                                // 1 forces verification. Success needs S_OK and a nonzero
                                // was-verified flag.
                                hr = clrstrongName.VerifyAssemblySignature(execPath, 1, ref wasVerified);
                                result = (hr == 0 && wasVerified != 0);
                            }
                        }
                    }
                }
                finally
                {
                    // Released in the reverse order of acquisition.
                    if (clrstrongName != null)
                    {
                        Marshal.ReleaseComObject(clrstrongName);
                        clrstrongName = null;
                    }
                    if (clrruntimeInfo != null)
                    {
                        Marshal.ReleaseComObject(clrruntimeInfo);
                        clrruntimeInfo = null;
                    }
                    if (clrmetaHost != null)
                    {
                        Marshal.ReleaseComObject(clrmetaHost);
                        clrmetaHost = null;
                    }
                }
                return result;
            }

			/// <summary>
			/// The placeholder methods keep vtable slots aligned. Removing or reordering any of
			/// them moves GetInterface, so calls land on a different native method.
			/// </summary>
			[ComImport]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			[Guid("BD39D1D2-BA2F-486a-89B0-B4B0CB466891")]
			private interface ICLRRuntimeInfo
			{
				[PreserveSig]
				int ReservedRuntimeInfoMethod01();

				[PreserveSig]
				int ReservedRuntimeInfoMethod02();

				[PreserveSig]
				int ReservedRuntimeInfoMethod03();

				[PreserveSig]
				int ReservedRuntimeInfoMethod04();

				[PreserveSig]
				int ReservedRuntimeInfoMethod05();

				[PreserveSig]
				int ReservedRuntimeInfoMethod06();

				/// <summary>
				/// Must stay the seventh slot.
				/// </summary>
				[PreserveSig]
				int GetInterface(ref Guid CLSID, ref Guid IID, ref IntPtr ppv);

				[PreserveSig]
				int ReservedRuntimeInfoMethod08();

				[PreserveSig]
				int ReservedRuntimeInfoMethod09();

				[PreserveSig]
				int ReservedRuntimeInfoMethod10();

				[PreserveSig]
				int ReservedRuntimeInfoMethod11();

				[PreserveSig]
				int ReservedRuntimeInfoMethod12();
			}

			/// <summary>
			/// As above, the placeholders fix VerifyAssemblySignature at slot 21.
			/// </summary>
			[ComImport]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			[Guid("9FD93CCF-3280-4391-B3A9-96E1CDE77C8D")]
			private interface ICLRStrongName
			{
				[PreserveSig]
				int ReservedStrongNameMethod01();

				[PreserveSig]
				int ReservedStrongNameMethod02();

				[PreserveSig]
				int ReservedStrongNameMethod03();

				[PreserveSig]
				int ReservedStrongNameMethod04();

				[PreserveSig]
				int ReservedStrongNameMethod05();

				[PreserveSig]
				int ReservedStrongNameMethod06();

				[PreserveSig]
				int ReservedStrongNameMethod07();

				[PreserveSig]
				int ReservedStrongNameMethod08();

				[PreserveSig]
				int ReservedStrongNameMethod09();

				[PreserveSig]
				int ReservedStrongNameMethod10();

				[PreserveSig]
				int ReservedStrongNameMethod11();

				[PreserveSig]
				int ReservedStrongNameMethod12();

				[PreserveSig]
				int ReservedStrongNameMethod13();

				[PreserveSig]
				int ReservedStrongNameMethod14();

				[PreserveSig]
				int ReservedStrongNameMethod15();

				[PreserveSig]
				int ReservedStrongNameMethod16();

				[PreserveSig]
				int ReservedStrongNameMethod17();

				[PreserveSig]
				int ReservedStrongNameMethod18();

				[PreserveSig]
				int ReservedStrongNameMethod19();

				[PreserveSig]
				int ReservedStrongNameMethod20();

				/// <summary>
				/// Must stay the twenty-first slot. Its flags are marshalled as single bytes.
				/// </summary>
				[PreserveSig]
				int VerifyAssemblySignature([MarshalAs(UnmanagedType.LPWStr)] string wszFilePath, [MarshalAs(UnmanagedType.U1)] byte fForceVerification, [MarshalAs(UnmanagedType.U1)][In][Out] ref byte pfWasVerified);

				[PreserveSig]
				int ReservedStrongNameMethod22();

				[PreserveSig]
				int ReservedStrongNameMethod23();

				[PreserveSig]
				int ReservedStrongNameMethod24();

				[PreserveSig]
				int ReservedStrongNameMethod25();
			}

			[ComImport]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			[Guid("D332DB9E-B9B3-4125-8207-A14884F53216")]
			private interface ICLRMetaHost
			{
				/// <summary>
				/// GetRuntime must stay the first slot after IUnknown.
				/// </summary>
				[PreserveSig]
				int GetRuntime([MarshalAs(UnmanagedType.LPWStr)] string pwzVersion, ref Guid refiid, out IntPtr ppRuntime);

				[PreserveSig]
				int GetVersionFromFile([MarshalAs(UnmanagedType.LPWStr)] string pwzFilePath, [MarshalAs(UnmanagedType.LPWStr)][In][Out] StringBuilder pwzBuffer, ref uint pcchBuffer);

				[PreserveSig]
				int ReservedMetaHostMethod01();

				[PreserveSig]
				int ReservedMetaHostMethod02();

				[PreserveSig]
				int ReservedMetaHostMethod03();

				[PreserveSig]
				int ReservedMetaHostMethod04();

				[PreserveSig]
				int ReservedMetaHostMethod05();
			}
		}
	}
}
