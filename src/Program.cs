/*
 * Decompresses a file through a native DLL and records the outcome for a calling program. It
 * writes the DLL's integer result to a sentinel file and then optionally checks the output against
 * an original copy. Main reads the compressed path, output path and sentinel path, with an
 * optional fourth argument naming the original file. _ArgsPassed must be set before
 * CheckCompareTest runs, because that method reads the fourth argument from it.
 */
using System;
namespace cmpcsl
{
	class Program
	{
		
		const string _strUncompressDll = "uncmp.dll";
		static string csCompareResultExtension = ".res.txt";
		
		static string[] _ArgsPassed;
		
		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern void SetDllDirectory(string lpPathName);
		
		
		//function to compare original and uncompressed file.
		[System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int memcmp(System.Byte[] b1, System.Byte[] b2, long count);
		
		
		/// <summary>
		/// The native return value is treated as an error code and passed unchanged to the sentinel
		/// file.
		/// </summary>
		[System.Runtime.InteropServices.DllImport(_strUncompressDll, SetLastError = true)]
		private static extern int explode64_explode(string vsCmpFile, string vsRawFile);
		
		static void Main(string[] args)
		{
			
			string strArg1 = args[0];
			string strArg2 = args[1];
			string strArg3 = args[2];
			
			System.Console.WriteLine("About to start Try block");
			
			try
			{
				System.Console.WriteLine("About to call uncmp dll");
				int iError = UncompressCmpFile(strArg1, strArg2);
				// The sentinel is written even when decompression failed, so the caller always
				// gets a code, which is -1 if the native call threw.
				WriteSentinelFile(strArg3, iError);
				
				_ArgsPassed = args;
				CheckCompareTest(strArg2);
				
				string strResult = string.Format(" Uncompressed [ {0} ] /n to [ {1} ] /n with error code {2} ", 
				                                 strArg1, 
				                                 strArg2, 
				                                 iError);
				System.Console.WriteLine(strResult);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Error ");
				System.Console.WriteLine(ex.Message);
			}
		}
		
		//function to compare uncompressed and original file, result will be
		//return as True or False and written to result file
		static void CheckCompareTest ( string vsRawFileCreated ) 
		{
			try
			{
				bool bResultExt = (_ArgsPassed.Length > 3);
				
				if (!bResultExt)
				{
					return;//Do not need to write
				}
				
				string strOriginalFile = _ArgsPassed[3];
				
				bool bNameNotNull = !string.IsNullOrEmpty(strOriginalFile);
				
				if (bNameNotNull)
				{
					// For example, an original named a.bin gets its True or False result in
					// a.bin.res.txt.
					string strResultFileName = strOriginalFile + csCompareResultExtension;
					
					bool bMatch = CompareTestFile(vsRawFileCreated, strOriginalFile);
					//strResultFileName is name of new file containing "bool" result
					Microsoft.VisualBasic.FileIO.FileSystem.WriteAllText(strResultFileName, 
					                                          bMatch.ToString(),
					                                          false);
					return;
				}
			}
			catch (Exception)
			{
				throw;//Main reports it, so a result file that can't be written isn't shown as success
			}
		}
		
		static  bool CompareTestFile( string vsRawFileCreated , string vsOriginalFile )
		{
			try
			{
				System.Byte[] OriginalByteArray = Microsoft.VisualBasic.FileIO.FileSystem.ReadAllBytes(vsOriginalFile);
				
				System.Byte[] UncompressedByteArray = Microsoft.VisualBasic.FileIO.FileSystem.ReadAllBytes (vsRawFileCreated);
				
				Int64 iLength = OriginalByteArray.Length;
				// An empty original counts as a mismatch even if the output is also empty. The
				// equal-length check also keeps memcmp within both arrays.
				if (iLength == 0 || iLength != UncompressedByteArray.Length)
				{
					return false;//Memory compare is false
				}
				
				// memcmp returns 0 only when every byte matches.
				return 0 == memcmp(OriginalByteArray, UncompressedByteArray, iLength);
			}
			catch (Exception)
			{
				// Read failures, such as a missing file, are reported as a mismatch instead of
				// propagating.
				return false;//Memory compare is false
			}
		}
		
		//Create a file named by calling program, pass it path
		static void WriteSentinelFile(string vsSentinelFileName, int viErrorCode)
		{           
			// The code is stored as 4 bytes in machine byte order, so -1 becomes FF FF FF FF.
			System.Byte[] byteArray = BitConverter.GetBytes(viErrorCode);
			
			Microsoft.VisualBasic.FileIO.FileSystem.WriteAllBytes
				(vsSentinelFileName, byteArray, false);
		}

		static int UncompressCmpFile( string vsCmpFile , string vsRawFile )
		{
			try
			{
				return explode64_explode(vsCmpFile, vsRawFile);
			}
			catch (Exception ex)
			{
				// This also catches a missing or unloadable uncmp.dll, which is reported as -1.
				System.Console.WriteLine(ex.Message);
				System.Console.WriteLine(ex.Source);
				return -1;
			}
		}
		
		private static void SetAppDir()
		{

		    // Adds the executing assembly's folder to the native DLL search path, so uncmp.dll can
		    // be loaded from beside the executable.
		    string strDLLPath = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location);
		    SetDllDirectory(strDLLPath);
		}

	}
}
