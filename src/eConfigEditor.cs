using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using PelmeNex.Properties;
using System.Windows.Forms;
using PelmeNex.Helpers;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PelmeNex
{
    /// <summary>
    /// Bindings to ecfg.dll, which SetupApp writes into the base directory. All entry points use
    /// Cdecl with SetLastError false, so Marshal.GetLastWin32Error carries nothing from these
    /// calls. Parameters marked LPStr are passed as ANSI even where the import declares
    /// CharSet.Unicode. A delegate handed to native code has to stay referenced by the caller for
    /// as long as the library may call it, because the marshalled thunk is collected with the
    /// delegate. HttpData.contentType is an inline field of 256 Unicode characters, and longer
    /// strings are truncated to fit with a terminating null.
    /// </summary>
    class eConfigEditor
    {
        ///<summary>
        /// The Initialize method initializes the eConfigEditor library and its embedded HTTP server.
        /// </summary>
        /// <param name="rootPath">A path to the directory containing the SOLVEREN product modules.</param>
        /// <param name="port">The TCP port the HTTP server should listen on. Specify 0 to disable the embedded HTTP server, and instead use the callback for manual HTTP handling.</param>
        /// <param name="httpCallback">An optional custom resource callback.</param>
        /// <param name="httpContext">A pointer to an opaque context value, passed to the HTTP callback.</param>
        /// <returns>True if the library could be initialized, otherwise false.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Initialize")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Initialize(
            [MarshalAs(UnmanagedType.LPStr)] string rootPath,
            UInt16 port,
            HttpRequestCallback httpCallback = null,
            IntPtr httpContext = default);

        ///<summary>
        /// The Deinitialize method deinitializes the eConfigEditor library. It stops the embedded HTTP server (if it was enabled), releases allocated
        /// resources, unloads any SOLVEREN product modules, and brings the library back to an uninitialized state.
        /// </summary>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Deinitialize")]
        public static extern void Deinitialize();

        ///<summary>
        ///The IsInitialized method determines if the eConfigEditor library has been initialized.
        /// </summary>
        /// <returns>True if the library has been initialized, otherwise false.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "IsInitialized")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsInitialized();

        ///<summary>
        ///The CheckUpdate method checks for updates to the eConfigEditor's SOLVEREN module definitions.
        /// </summary>
        /// <returns>Indicates an update status.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CheckUpdate")]
        public static extern UpdateStatus CheckUpdate();

        ///<summary>
        ///The Update method checks for updates and if an update is available, downloads updates to the eConfigEditor's SOLVEREN modules.
        ///The Update method must be called before the Start method, as it unloads any already loaded modules.
        /// </summary>
        /// <param name="callbacks">User-defined callback functions for progress monitoring.</param>
        /// <param name="errorCode">The Update method returns the error code of the Updater module in this value.</param>
        /// <returns>True if the update finished successfully, otherwise false.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Update")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Update(
            IntPtr callbacks = default,
            IntPtr errorCode = default);

        ///<summary>
        ///The Start method loads the eConfigEditor's SOLVEREN module definitions.
        /// </summary>
        /// <returns>Startup status.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Start")]
        public static extern StartStatus Start();

        ///<summary>
        ///The Stop method unloads the eConfigEditor's SOLVEREN module definitions.
        ///</summary>
        ///<param name="force">If true, the eConfigEditor's SOLVEREN module definitions are unloaded, even if in use by an external library, otherwise false.</param>
        ///<remarks>eConfigEditor is unaffected by calling the Stop and Start methods, however internal resources allocated by registered callbacks from transactions are lost.</remarks>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Stop")]
        public static extern void Stop([MarshalAs(UnmanagedType.Bool)] bool force = false);

        ///<summary>
        ///The IsRunning method determines if the eConfigEditor's SOLVEREN module definitions are currently loaded.
        /// </summary>
        ///<returns>True if the SOLVEREN module definitions are currently loaded, otherwise false.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "IsRunning")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsRunning();

        ///<summary>
        ///The Export method exports a filtered configuration.
        /// </summary>
        ///<param name="transaction">A specific configuration transaction. Specify <b>zero</b> to use the default transaction.</param>
        ///<returns>An XML string containing the filtered configuration. The native string is freed once it has been read.</returns>
        public static string Export(UInt64 transaction)
        {
            // Only the managed copy leaves this method. The native string is released inside
            // ReadAndFree.
            return ReadAndFree(ExportPointer(transaction));
        }

        /// <summary>
        /// CharSet.Ansi here matches PtrToStringAnsi in ReadAndFree. The import is private so
        /// callers cannot obtain the pointer and skip the free.
        /// </summary>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "Export")]
        private static extern IntPtr ExportPointer(UInt64 transaction);

        ///<summary>
        ///The Import method imports an unfiltered configuration.
        /// </summary>
        ///<param name="transaction">A specific configuration transaction. Specify <b>zero</b> to use the default transaction.</param>
        ///<param name="xml">An XML string containing the unfiltered configuration.</param>
        ///<returns>True if the configuration was processed successfully, otherwise false.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Import")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Import(UInt64 transaction, StringBuilder xml);

        ///<summary>
        ///The Free method frees allocated resources earlier returned by an eConfigEditor or HTTP callback.
        /// </summary>
        ///<param name="data">A pointer returned by an eConfigEditor or HTTP callback.</param>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Free")]
        public static extern void Free(IntPtr data);

        /// <summary>
        /// Takes ownership of a string allocated by ecfg.dll and returns it through the library's
        /// own Free rather than a Marshal free routine. Each pointer must pass through here exactly
        /// once, because a second call would free it twice.
        /// </summary>
        private static string ReadAndFree(IntPtr data)
        {
            // The copy is made before freeing, since the text cannot be read after Free.
            // PtrToStringAnsi returns null for IntPtr.Zero, so a null pointer gives a null string
            // and Free is skipped.
            string text = Marshal.PtrToStringAnsi(data);
            if (data != IntPtr.Zero)
            {
                Free(data);
            }
            return text;
        }

        ///<summary> 
        /// The MergePolicies method merges two existing policies. 
        /// </summary> 
        /// <param name="policy1">A valid policy and the base policy for the merge operation.</param>
        /// <param name="policy2">A valid policy to merge into <i>policy1</i>.</param>
        /// <param name="buffer">A pointer to an application owned buffer that should contain the result of the merge operation. The application can call the method without a buffer
        /// to determine the buffer size required.</param>
        /// <param name="mergedPolicyBufferSize">A value that receives the buffer size in bytes.</param>
        /// <returns>The status of the merge operation, including whether the buffer was too small.</returns> 
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "MergePolicies")]
        public static extern MergePoliciesStatus MergePolicies(
            [MarshalAs(UnmanagedType.LPStr)]
                string policy1,
            [MarshalAs(UnmanagedType.LPStr)]
                string policy2,
            StringBuilder buffer,
            ref IntPtr mergedPolicyBufferSize
            );

        ///<summary> 
        /// The ExportPolicy method exports the filtered configuration as a policy. 
        /// </summary> 
        /// <param name="transaction">The transaction to export.</param>
        /// <returns>The policy as a JSON encoded string. The native string is freed once it has been read.</returns> 
        public static string ExportPolicy(UInt64 transaction)
        {
            // Same read-then-free pattern as Export. The result is JSON text, not base64.
            return ReadAndFree(ExportPolicyPointer(transaction));
        }

        /// <summary>
        /// U8 states explicitly that the transaction is marshalled as a 64-bit value, the same as
        /// the default for UInt64.
        /// </summary>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ExportPolicy")]
        private static extern IntPtr ExportPolicyPointer([MarshalAs(UnmanagedType.U8)] UInt64 transaction);

        ///<summary> 
        /// The ConvertConfigToPolicy method converts an XML representation of a configuration to a policy. 
        /// </summary> 
        /// <param name="product">A string containing an SOLVEREN product.</param>
        /// <param name="xml">A string containing a valid XML configuration.</param>
        /// <returns>The policy as a base64 encoded JSON string. The native string is freed once it has been read.</returns> 
        public static string ConvertConfigToPolicy(string product, string xml)
        {
            // Converters.ConvertConfigurationToB64Policy returns this result as-is, relying on it
            // already being base64. A null pointer from the library becomes null here.
            return ReadAndFree(ConvertConfigToPolicyPointer(product, xml));
        }

        /// <summary>
        /// Both strings are converted to the current ANSI code page, so characters outside that
        /// code page do not survive.
        /// </summary>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ConvertConfigToPolicy")]
        private static extern IntPtr ConvertConfigToPolicyPointer([MarshalAs(UnmanagedType.LPStr)] string product, [MarshalAs(UnmanagedType.LPStr)] string xml);

        ///<summary> 
        /// The CreateTransactionFromPolicy method creates a new transaction from a policy.
        /// </summary>
        /// <param name="product">A string containing an SOLVEREN product.</param>
        /// <param name="policy">A valid policy.</param>
        /// <returns>The identifier of the created transaction.</returns>
        [DllImport("ecfg.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CreateTransactionFromPolicy")]
        public static extern UInt64 CreateTransactionFromPolicy([MarshalAs(UnmanagedType.LPStr)] string product, [MarshalAs(UnmanagedType.LPStr)] string policy);

        ///<summary> 
        /// An application-defined callback function used to perform a specific task in preparation for updating the eConfigEditor resources. 
        /// </summary> 
        /// <param name="context">Pointer to the update context structure.</param> 
        public delegate void UpdaterCallbackCompileFile(IntPtr context);

        ///<summary> 
        /// An application-defined callback function used to perform a specific task to download a file. 
        /// </summary> 
        /// <param name="fileName">Name of the file.</param> 
        /// <param name="downloadedChunkSize">If the callback function is called multiple times to perform a specific task, this parameter represents the total size of the data currently contained in the buffer.</param> 
        /// <param name="context">Pointer to the update context structure.</param> 
        public delegate void UpdaterCallbackDownloadFile(
            string fileName,
            [MarshalAs(UnmanagedType.SysUInt)] UIntPtr downloadedChunkSize,
            IntPtr context);

        ///<summary> 
        /// An application-defined callback function used to perform a specific task at the beginning of the download.
        /// </summary> 
        /// <param name="downloadSize">The expected size in bytes of the data.</param> 
        /// <param name="context">Pointer to the update context structure.</param> 
        public delegate void UpdaterCallbackDownloadStart(
            [MarshalAs(UnmanagedType.SysUInt)] UIntPtr downloadSize,
            IntPtr context);

        ///<summary> 
        /// The HttpData structure contains information about the HTTP data.
        /// </summary> 
        /// <remarks>
        /// <para>
        /// When there is a request for a resource that cannot be mapped to one of the eConfigEditor internal resources, the eConfigEditor HTTP callback function is executed.
        /// </para> 
        /// <para>
        /// All HTTP responses must include an associated HTTP header. eConfigEditor attempts to create a proper header using the information that the application sets in the HttpData structure.
        /// The application should set contentType to either a string containing the content type or to the full HTTP header block, including the "HTTP/1.1" header and the content type. If set to the
        /// content type only, eConfigEditor constructs the full header, including some fields from the standard template header. If <i>contentType</i> is not set, no header is constructed.
        /// <i>actualBufferSize</i> must be set to zero to return <i>buffer</i> to eConfigEditor after HttpStatus::Ok has been returned by the callback. <i>bufferSize</i> must be set to the size of
        /// <i>buffer</i> in the preceding case.
        /// </para>
        /// <para>In a previous release, the buffer had to be followed by at least 32 unused bytes which were only optionally used when the HttpStatus::Pass status was returned. This requirement
        /// no longer applies.</para>
        /// <para>In order to implement a custom alias or proxy to an external web server, the eConfigEditor HTTP callback may return eConfigEditor::HttpStatus::Pass, in which case the data in
        /// <i>buffer</i> is ignored, and the HTTP server will attempt to fill the request from an alias server or proxy, and return the response to the HTTP client. Note that the resource must
        /// not have been processed by the eConfigEditor callback combined with eConfigEditor::HttpStatus::Pass. No further action is required from the application, and no additional buffer
        /// space is required.
        /// </para>
        /// <para>If the eConfigEditor callback returns eConfigEditor::HttpStatus::InsufficientBuffer, <i>actualBufferSize</i> must be set before the return to indicate the actual space required.</para>
        /// </remarks>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HttpData
        {
            ///<summary>
            ///The address of the data buffer.
            /// </summary>
            public IntPtr buffer;

            ///<summary>
            ///The number of bytes in the data buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.SysUInt)]
            public UIntPtr bufferSize;

            ///<summary>
            ///The actual size in bytes of the data buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.SysUInt)]
            public UIntPtr actualBufferSize;

            ///<summary>
            ///The type of the content data to tell the Solveren web server.
            ///</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string contentType;
        };

        /// <summary>
        /// Values are numbered by declaration order from 0, and CheckUpdate's return is decoded by
        /// that number. Reordering or inserting members changes the meaning of every later value.
        /// </summary>
        public enum UpdateStatus
        {
            /// <summary>
            /// UpdateUpToDate is 0, UpdateAvailable 1, UpdateErrorNotInitialized 2 and UpdateError
            /// 3.
            /// </summary>
            UpdateUpToDate, UpdateAvailable, UpdateErrorNotInitialized, UpdateError
        };

        public enum StartStatus
        {
            /// <summary>
            /// StartOk is 0. Every other value returned by Start is an error state.
            /// </summary>
            StartOk,
            StartErrorNotInitialized,
            StartErrorLoadingModules,
            StartErrorInitializingResources,
            StartErrorInitializingModules
        };

        ///<summary> 
        /// An application-defined callback function used to perform a specific task during an HTTP request. 
        /// </summary> 
        /// <param name="uriPath">The URI path of the requested resource.</param> 
        /// <param name="context">The context value for the callback.</param> 
        /// <param name="data">A pointer to an application owned buffer containing the custom HTTP response.</param> 
        /// <returns> 
        /// <para>If the return value is HttpStatus::Ok, the callback has attempted to process the request and a response is returned to the HTTP client.</para> 
        /// <para>If the return value is HttpStatus::Pass, no attempt to process the request has been made, and it is passed on to the embedded HTTP server.</para> 
        /// <para>If the return value is HttpStatus::InsufficientBuffer, <i>data.actualBufferSize</i> must be set and the callback called again with a buffer that is at least that large.</para> 
        /// </returns> 
        public delegate HttpRequestStatus HttpRequestCallback(
            string uriPath,
            IntPtr context,
            ref HttpData data);

        ///<summary>
        ///An HttpStatus indicates the status of a transaction.
        /// </summary>
        public enum HttpRequestStatus
        {
            ///<summary>
            ///The callback has attempted to process the request and a response is returned to the HTTP client.
            /// </summary>
            HttpStatusOk,

            ///<summary>
            ///No attempt to process the request has been made, and it is passed on to the embedded HTTP server.
            /// </summary>
            HttpStatusPass,

            ///<summary>
            ///<i>data.actualBufferSize</i> must be set and the callback called again with a buffer that is at least that large.
            /// </summary>
            HttpStatusInsufficientBuffer,
        };

        /// <summary>
        /// Decoded by declaration order: Ok is 0, InsufficientBuffer 1 and Error 2.
        /// MergeB64Policies compares the first call's result only against InsufficientBuffer.
        /// </summary>
        public enum MergePoliciesStatus
        {
            Ok,
            /// <summary>
            /// The library has written the required size to mergedPolicyBufferSize, and the caller
            /// repeats the call with a buffer at least that large.
            /// </summary>
            InsufficientBuffer,
            Error,
        };
    }
}
