// Stands for the native functions that the decompiled Module1 (Module1.cs, Module1.SilaArrays.cs) calls but
// does not define: the C++ runtime (operator new/delete, memmove), the C++ standard library's string,
// vector, allocator, iterator and stream-buffer members, and members of the other vendor's native SiLA
// types. Declarations only, with no body; compiled into Module1.csproj.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ch.infoteamsoftware.sila.serviceprovider;

internal unsafe partial class Module1
{
    // C++ runtime
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void* @new(uint _Size);
    /// <summary>
    /// This stub declares operator delete with no body, while the C++ operator delete frees the
    /// memory block that operator new returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void delete(void* _Ptr);
    /// <summary>
    /// This stub declares memmove with no body, while the C runtime's memmove copies _Size bytes
    /// from _Src to _Dst, even when the two ranges overlap, and returns _Dst.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void* memmove(void* _Dst, void* _Src, uint _Size);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void ddh(std.exception* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void dda(int _Handle);

    // std::string
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern std.ao* bhi(std.ao* s, std.ao* _Right, uint _Roff, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern std.ao* bhi(std.ao* s, sbyte* _Ptr, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern std.ao* bif(std.ao* s, std.ao* _Right, uint _Roff, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern std.ao* bif(std.ao* s, sbyte* _Ptr, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern int bzt(std.ao* s, uint _Off, uint _N0, sbyte* _Ptr, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern sbyte* dfm(std.ao* s);

    // std::basic_streambuf / basic_stringbuf / basic_ostringstream
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern sbyte* dci(std.ay* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern sbyte* dcj(std.ay* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern sbyte* dcl(std.ay* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern sbyte* dcm(std.ay* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern sbyte* dcp(std.ay* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void dcn(std.ay* s, int _Off);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void dco(std.ay* s, sbyte* _First, sbyte* _Next, sbyte* _Last);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void dcr(std.ay* s, sbyte* _First, sbyte* _Last);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void bju(std.bu* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void dcb(std.az* s);

    // std::vector of cParameter, std::string, cCommand* and int
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void dbt(std._Container_base0* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void bhw(std.au* s, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void bhx(std.au* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void ParameterVectorOutOfRange(std.au* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cParameter* bkd(cParameter* _First, cParameter* _Last, cParameter* _Dest, std.bl* _Al, int _Cat, std._Nonscalar_ptr_iterator_tag _Tag);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void bvb(std.be* s, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void bvd(std.bg* s, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern int* bjq(uint _Count, int _Ptr);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern int* bkc(std.am _First, std.am _Last, int* _Dest, std.bp* _Al, std._Nonscalar_ptr_iterator_tag _Tag);
    [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool cqp(std.bo* s, int* _Ptr);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void cqq(std.bo* s, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void cqr(std.bo* s, int* _First, int* _Last);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern int* crz(int* _Val);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void csa(std.bp* _Al, int* _Pdest, int* _Src);

    // std::vector<cString>
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void StringVectorClear(std.fg* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void StringVectorOutOfRange(std.fg* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void StringVectorReserve(std.fg* s, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void StringVectorTooLong(std.fg* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cString* cnh(uint _Count, int _Ptr);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cString* cnk(std.ff _First, std.ff _Last, cString* _Dest, std.fh* _Al);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void cno(std.fh* _Al, cString* _Pdest, cString* _Src);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cString* cnu(cString* _First, cString* _Last, cString* _Dest, std.fh* _Al, std._Nonscalar_ptr_iterator_tag _Tag);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cString* cny(cString* _First, cString* _Last, cString* _Dest, std.fh* _Al, cString* _Valty, std._Nonscalar_ptr_iterator_tag _Tag);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void dfu(std.fh* _Al, cString* _Pdest, cString* _Src);

    // std::vector<cInt>
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntVectorClear(std.fl* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntVectorReserveForGrowth(std.fl* s, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntVectorOutOfRange(std.fl* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntVectorOrphanRange(std.fl* s, cInt* _First, cInt* _Last);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern uint IntVectorMaxSize(std.fl* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntVectorTooLong(std.fl* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cInt* IntVectorUninitializedCopy(std.fl* s, cInt* _First, cInt* _Last, cInt* _Dest);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntAllocatorDeallocate(std.fn* _Al, cInt* _Ptr, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cInt* IntAllocatorAllocate(std.fn* _Al, uint _Count);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void ConstructIntFromElement(std.fn* _Al, cInt* _Pdest, cInt* _Src);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void ConstructIntFromValue(std.fn* _Al, cInt* _Pdest, cInt* _Src);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void DestroyInts(cInt* _First, cInt* _Last, std.fn* _Al);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cInt* CopyInts(cInt* _First, cInt* _Last, cInt* _Dest);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cInt* IntAddressOf(cInt* _Val);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntIteratorConstruct(std.fm* s, cInt* _Ptr, std._Container_base0* _Pvector);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cInt* cqt(std.fm* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntConstIteratorConstruct(std.fk* s, cInt* _Ptr, std._Container_base0* _Pvector);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void IntConstIteratorIncrement(std.fk* s);
    [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool IntConstIteratorEquals(std.fk* s, std.fk* _Right);

    // the vendor's SiLA types: cBase, cString, cParameter, bi (cRange)
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void DestructBase(cBase* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void AssignBase(cBase* s, cBase* _Right);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void AssignString(cString* s, cString* _Right);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void CopyConstructString(cString* s, cString* _Right);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern void DestructString(cString* s);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern cParameter* byt(cParameter* s, cParameter* _Right);
    [MethodImpl(MethodImplOptions.InternalCall)] internal static extern bi* bhy(bi* s, bi* _Right);
}
