/*
 * Declares the COM message filter interface by its standard IID for use through COM interop.
 * PreserveSig makes each method hand back its int result directly, instead of having failure codes
 * turned into exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SPAInternal
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("00000016-0000-0000-C000-000000000046")]
	public interface IOleMessageFilter
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
	}
}
