/*
 * Low-level helpers that work on raw struct pointers through fixed byte offsets. They cover a byte
 * string with an inline buffer for short contents, a 16-bit variant of it, growable arrays of 4-,
 * 28- and 52-byte elements, a buffer object with read/write positions and a flag word at +64, and
 * getters that return fixed flags and numbers for each command type. Many routines put a string
 * object into the same empty state before anything reads it: the word at +20 becomes 15, the
 * length at +16 becomes 0, and the first byte becomes 0. The append routines (bgy, buw, bux) turn
 * an argument that lies inside the array into an index before the array grows, because growing may
 * move the storage.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Versioning;
using System.Runtime.ConstrainedExecution;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Xml.Schema;


internal partial class Module1
{
  internal static unsafe void bez(std._Bool_struct* s)
  {
  }

  /// <summary>
  /// Allocates nothing: the size argument is ignored and _Where comes back unchanged.
  /// </summary>
  internal static unsafe void* @new(uint __unnamed000, void* _Where)
  {
    return _Where;
  }

  /// <summary>
  /// The body is empty, so the finally blocks below that call this two-argument overload after a
  /// failed copy free nothing.
  /// </summary>
  internal static unsafe void delete(void* s, void* t)
  {
  }

  /// <summary>
  /// Walks forward to the first zero byte and returns the distance. For "ab\0" the result is 2. An
  /// empty string skips the loop and gives 0.
  /// </summary>
  internal static unsafe uint bfd(sbyte* _First)
  {
    sbyte* numPtr = _First;
    if (*_First != (sbyte) 0)
    {
      do
      {
        numPtr = (sbyte*) ((nint) numPtr + 1);
      }
      while (*numPtr != (sbyte) 0);
    }
    // The terminator is not counted. The pointer difference is narrowed through int to uint.
    return (uint) (int) ((nint) numPtr - (nint) _First);
  }

  internal static unsafe void bfe(sbyte* _Left, sbyte* _Right)
  {
    *_Left = *_Right;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bff(int* _Left, int* _Right)
  {
    // Both values are read as unsigned, but equality is the same either way.
    return (uint) *_Left == (uint) *_Right;
  }

  internal static int bfg()
  {
    // -1 is also the value bgu and bgv return when they cannot deliver a byte.
    return -1;
  }

  internal static unsafe void bfh(std._Iterator_base0* s, void* t)
  {
  }

  internal static unsafe void bfj(std.runtime_error* s)
  {
    // Hands the object to ddh as its exception base by a pointer cast; bfx does the same for its
    // own type.
    Module1.ddh((std.exception*) s);
  }

  internal static unsafe void bfx(BadConversion* s)
  {
    Module1.ddh((std.exception*) s);
  }

  /// <summary>
  /// Puts s into the empty inline state first, so that bhi reads a valid length and capacity
  /// instead of leftover memory. It then copies _Right from start 0 with uint.MaxValue as the
  /// count.
  /// </summary>
  [SpecialName]
  internal static unsafe std.ao* bgm(std.ao* s, std.ao* _Right)
  {
    *(int*) ((nint) s + 20) = 15;
    *(int*) ((nint) s + 16) = 0;
    *(sbyte*) s = (sbyte) 0;
    Module1.bhi(s, _Right, 0U, uint.MaxValue);
    return s;
  }

  /// <summary>
  /// Only sets up the empty state: capacity word 15, length 0, first byte 0.
  /// </summary>
  internal static unsafe std.ao* bgm(std.ao* s)
  {
    *(int*) ((nint) s + 20) = 15;
    *(int*) ((nint) s + 16) = 0;
    *(sbyte*) s = (sbyte) 0;
    return s;
  }

  /// <summary>
  /// Sets up the empty state, measures _Ptr up to its zero byte and copies exactly that many bytes.
  /// The terminator is not part of the count.
  /// </summary>
  internal static unsafe std.ao* bgm(std.ao* s, sbyte* _Ptr)
  {
    *(int*) ((nint) s + 20) = 15;
    *(int*) ((nint) s + 16) = 0;
    *(sbyte*) s = (sbyte) 0;
    sbyte* numPtr = _Ptr;
    if (*_Ptr != (sbyte) 0)
    {
      do
      {
        numPtr = (sbyte*) ((nint) numPtr + 1);
      }
      while (*numPtr != (sbyte) 0);
    }
    int _Count = (int) ((nint) numPtr - (nint) _Ptr);
    Module1.bhi(s, _Ptr, (uint) _Count);
    return s;
  }

  /// <summary>
  /// Sets up the empty state and then uses the two-argument bhi, which takes over _Right's contents
  /// and leaves _Right empty.
  /// </summary>
  internal static unsafe std.ao* dfk(std.ao* s, std.ao* _Right)
  {
    *(int*) ((nint) s + 20) = 15;
    *(int*) ((nint) s + 16) = 0;
    *(sbyte*) s = (sbyte) 0;
    Module1.bhi(s, _Right);
    return s;
  }

  internal static unsafe void bgn(std.ao* s)
  {
    // A value of 16 or more at +20 means the first word points to a heap buffer. The buffer is
    // freed before the reset, because the reset overwrites the word that decides this.
    if (16U <= (uint) *(int*) ((nint) s + 20))
      Module1.delete((void*) *(int*) s);
    *(int*) ((nint) s + 20) = 15;
    *(int*) ((nint) s + 16) = 0;
    *(sbyte*) s = (sbyte) 0;
  }

  internal static unsafe std.ao* bgo(std.ao* s, std.ao* _Right)
  {
    // Copy-assigns all of _Right into s through bhi with start 0 and count uint.MaxValue.
    return Module1.bhi(s, _Right, 0U, uint.MaxValue);
  }

  internal static unsafe std.ao* bgo(std.ao* s, sbyte* _Ptr)
  {
    // Same length scan as bfd, then the assignment uses that many bytes from _Ptr.
    sbyte* numPtr = _Ptr;
    if (*_Ptr != (sbyte) 0)
    {
      do
      {
        numPtr = (sbyte*) ((nint) numPtr + 1);
      }
      while (*numPtr != (sbyte) 0);
    }
    int _Count = (int) ((nint) numPtr - (nint) _Ptr);
    return Module1.bhi(s, _Ptr, (uint) _Count);
  }

  internal static unsafe uint bgq(std.ao* s)
  {
    // Returns the stored length without scanning for a terminator.
    return (uint) *(int*) ((nint) s + 16);
  }

  internal static unsafe void bgr(std.ar* s)
  {
    // Same pattern for the 16-bit string: the threshold is 8, the reset value is 7 and the
    // terminator is a 16-bit zero.
    if (8U <= (uint) *(int*) ((nint) s + 20))
      Module1.delete((void*) *(int*) s);
    *(int*) ((nint) s + 20) = 7;
    *(int*) ((nint) s + 16) = 0;
    *(short*) s = (short) 0;
  }

  internal static unsafe int bgu(std.bf* s, int _Meta)
  {
    // A byte can be put back only when dcj gives a non-null pointer above dci's pointer. Otherwise
    // the result is -1.
    if (Module1.dcj((std.ay*) s) != null && (nuint) (nint) Module1.dcj((std.ay*) s) > (nuint) (nint) Module1.dci((std.ay*) s))
    {
      if (_Meta != -1)
      {
        sbyte* s1 = (sbyte*) ((nint) Module1.dcj((std.ay*) s) - 1);
        // With bit 2 of the +64 flags set, a value that differs from the byte just before the
        // position is refused. Only the low byte of _Meta is compared, so 321 matches 'A' (65).
        if ((sbyte) _Meta != *s1 && (*(int*) ((nint) s + 64) & 2) != 0)
          return -1;
      }
      // After dcn is given -1, the value is stored at the position dcj now returns, unless _Meta
      // is -1, in which case nothing is written.
      Module1.dcn((std.ay*) s, -1);
      if (_Meta != -1)
        *Module1.dcj((std.ay*) s) = (sbyte) _Meta;
      int result;
      // Success returns _Meta itself, or 0 when _Meta was -1. For example, _Meta 65 returns 65.
      if (_Meta == -1)
        result = 0;
      else
        result = _Meta;
      return result;
    }
    return -1;
  }

  internal static unsafe int bgv(std.bf* s)
  {
    // With a null position there is nothing to read.
    if (Module1.dcj((std.ay*) s) == null)
      return -1;
    if ((nuint) (nint) Module1.dcj((std.ay*) s) < (nuint) (nint) Module1.dcm((std.ay*) s))
      return (int) (byte) *Module1.dcj((std.ay*) s);
    // Only tried when bit 4 of the flags is clear and dcl is non-null. The word at +60 keeps the
    // furthest position seen so far.
    if ((*(int*) ((nint) s + 64) & 4) == 0 && Module1.dcl((std.ay*) s) != null)
    {
      if ((nuint) (nint) Module1.dcl((std.ay*) s) > (nuint) (nint) Module1.dcj((std.ay*) s) || (nuint) (uint) *(int*) ((nint) s + 60) > (nuint) (nint) Module1.dcj((std.ay*) s))
      {
        // Raises the +60 mark to dcl's pointer when it lags behind. dco then gets dci, dcj and
        // that mark as the new limits before the byte at dcj is read.
        if ((nuint) (uint) *(int*) ((nint) s + 60) < (nuint) (nint) Module1.dcl((std.ay*) s))
          *(int*) ((nint) s + 60) = (int) Module1.dcl((std.ay*) s);
        Module1.dco((std.ay*) s, Module1.dci((std.ay*) s), Module1.dcj((std.ay*) s), (sbyte*) *(int*) ((nint) s + 60));
        return (int) (byte) *Module1.dcj((std.ay*) s);
      }
    }
    return -1;
  }

  /// <summary>
  /// Appends a copy of *_Val to an array of 52-byte elements with first at +0, last at +4 and end
  /// at +8.
  /// </summary>
  internal static unsafe void bgy(std.au* s, ch.infoteamsoftware.sila.serviceprovider.cParameter* _Val)
  {
    uint last = (uint) *(int*) ((nint) s + 4);
    // _Val lies inside [first, last) when it points at an element of this same array.
    if ((nuint) (nint) _Val < last && (uint) *(int*) s <= (nuint) (nint) _Val)
    {
      // Stored as an index because bhw may move the storage. For example, _Val = first+104 gives
      // index 2, and the source becomes new first + 104.
      nint index = ((nint) _Val - *(int*) s) / 52;
      // last equal to end means the array is full, so it grows by at least one element first.
      if ((int) last == *(int*) ((nint) s + 8))
        Module1.bhw(s, 1U);
      ch.infoteamsoftware.sila.serviceprovider.cParameter* _Src = (ch.infoteamsoftware.sila.serviceprovider.cParameter*) (index * 52 + *(int*) s);
      ch.infoteamsoftware.sila.serviceprovider.cParameter* _Newlast = (ch.infoteamsoftware.sila.serviceprovider.cParameter*) *(int*) ((nint) s + 4);
      bool copied = false;
      try
      {
        if (_Newlast != null)
          Module1.byt(_Newlast, _Src);
        copied = true;
      }
      finally
      {
        // If byt throws, copied stays false, the cleanup runs, and the exception continues upward
        // without last being advanced.
        if (!copied)
          Module1.delete((void*) _Newlast, (void*) _Newlast);
      }
      *(int*) ((nint) s + 4) = *(int*) ((nint) s + 4) + 52;
    }
    else
    {
      if ((int) last == *(int*) ((nint) s + 8))
        Module1.bhw(s, 1U);
      ch.infoteamsoftware.sila.serviceprovider.cParameter* _Newlast1 = (ch.infoteamsoftware.sila.serviceprovider.cParameter*) *(int*) ((nint) s + 4);
      bool copied = false;
      try
      {
        if (_Newlast1 != null)
          Module1.byt(_Newlast1, _Val);
        copied = true;
      }
      finally
      {
        if (!copied)
          Module1.delete((void*) _Newlast1, (void*) _Newlast1);
      }
      *(int*) ((nint) s + 4) = *(int*) ((nint) s + 4) + 52;
    }
  }

  internal static unsafe void bgz(std.au* s)
  {
    Module1.bhx(s);
  }

  internal static unsafe ch.infoteamsoftware.sila.serviceprovider.cRange* bhd(
    ch.infoteamsoftware.sila.serviceprovider.bi* s)
  {
    // Gets a 16-byte block and builds a copy of s in it with bhy. The result is returned as a
    // cRange pointer.
    ch.infoteamsoftware.sila.serviceprovider.bi* _Ptr = (ch.infoteamsoftware.sila.serviceprovider.bi*) Module1.@new(16U);
    ch.infoteamsoftware.sila.serviceprovider.bi* biPtr;
    bool copied = false;
    try
    {
      if (_Ptr != null)
        biPtr = Module1.bhy(_Ptr, s);
      else
        biPtr = null;
      copied = true;
    }
    finally
    {
      // Reached without copied set only when bhy throws; the block is then handed to
      // single-argument delete.
      if (!copied)
        Module1.delete((void*) _Ptr);
    }
    return (ch.infoteamsoftware.sila.serviceprovider.cRange*) biPtr;
  }

  /// <summary>
  /// Move-assigns _Right into s. Assigning an object to itself changes nothing.
  /// </summary>
  internal static unsafe std.ao* bhi(std.ao* s, std.ao* _Right)
  {
    if (s != _Right)
    {
      if (16U <= (uint) *(int*) ((nint) s + 20))
        Module1.delete((void*) *(int*) s);
      *(int*) ((nint) s + 20) = 15;
      *(int*) ((nint) s + 16) = 0;
      *(sbyte*) s = (sbyte) 0;
      // Inline contents are copied along with the terminator. For a length of 5, that is 6 bytes.
      if ((uint) *(int*) ((nint) _Right + 20) < 16U)
      {
        Module1.memmove((void*) s, (void*) _Right, (uint) (*(int*) ((nint) _Right + 16) + 1));
      }
      else
      {
        *(int*) s = *(int*) _Right;
        *(int*) _Right = 0;
      }
      *(int*) ((nint) s + 16) = *(int*) ((nint) _Right + 16);
      *(int*) ((nint) s + 20) = *(int*) ((nint) _Right + 20);
      *(int*) ((nint) _Right + 20) = 15;
      *(int*) ((nint) _Right + 16) = 0;
      *(sbyte*) _Right = (sbyte) 0;
    }
    return s;
  }

  internal static unsafe std.bj* bhk(std.ao* s, std.bj* t)
  {
    // Returns t; s is not read.
    return t;
  }

  internal static unsafe std.bm* bhn(std.bm* s, std.bj* _Al)
  {
    return s;
  }

  internal static unsafe void bho(std.bm* s)
  {
  }

  internal static unsafe std.bj* bhp(std.bj* s)
  {
    return s;
  }

  [SpecialName]
  internal static unsafe std.bj* bhp(std.bj* s, std.bj* t)
  {
    return s;
  }

  internal static unsafe void bhq(std.bj* s, sbyte* _Ptr, uint __unnamed001)
  {
    // The element count is ignored; only the pointer is released.
    Module1.delete((void*) _Ptr);
  }

  internal static unsafe void bhu(std.bf* s)
  {
    // Bit 1 of the flags marks storage that this object must free. The dcl/dcp/dcm calls run for
    // their effect, and their results are discarded.
    if ((*(int*) ((nint) s + 64) & 1) != 0)
    {
      if (Module1.dcl((std.ay*) s) != null)
        Module1.dcp((std.ay*) s);
      else
        Module1.dcm((std.ay*) s);
      Module1.dci((std.ay*) s);
      Module1.delete((void*) Module1.dci((std.ay*) s));
    }
    // Afterwards every position is null, the +60 mark is 0 and bit 1 is cleared. For example,
    // flags 5 become 4.
    Module1.dco((std.ay*) s, (sbyte*) null, (sbyte*) null, (sbyte*) null);
    Module1.dcr((std.ay*) s, (sbyte*) null, (sbyte*) null);
    *(int*) ((nint) s + 60) = 0;
    *(int*) ((nint) s + 64) = *(int*) ((nint) s + 64) & -2;
  }

  internal static unsafe void bid(std.bo* s)
  {
    // Word 0 is the first element, +4 is last and +8 is end. dbt runs before the storage is
    // released.
    if (*(int*) s != 0)
    {
      Module1.dbt((std._Container_base0*) s);
      Module1.delete((void*) *(int*) s);
    }
    *(int*) s = 0;
    *(int*) ((nint) s + 4) = 0;
    *(int*) ((nint) s + 8) = 0;
  }

  internal static unsafe uint bie(std.bo* s)
  {
    // Counts 4-byte elements: 12 bytes between first and last give 3.
    return (uint) ((*(int*) ((nint) s + 4) - *(int*) s) >> 2);
  }

  internal static unsafe std.ao* bif(std.ao* s, std.ao* _Right)
  {
    // Passes start 0 and count uint.MaxValue to the four-argument bif.
    return Module1.bif(s, _Right, 0U, uint.MaxValue);
  }

  internal static unsafe void bim(std.bk* s, char* _Ptr, uint __unnamed001)
  {
    Module1.delete((void*) _Ptr);
  }

  internal static unsafe int bio(std.bf* s, int _Mode)
  {
    // Inverts bits 1 and 2 of _Mode into flags 4 and 2, and maps bits 8 and 4 to 8 and 16. _Mode 0
    // gives 6, 1 gives 2 and 3 gives 0. The values 2 and 4 are the bits bgu and bgv test at +64.
    int flags = 0;
    if ((_Mode & 1) == 0)
      flags = 4;
    if ((_Mode & 2) == 0)
      flags |= 2;
    if ((_Mode & 8) != 0)
      flags |= 8;
    if ((_Mode & 4) != 0)
      flags |= 16;
    return flags;
  }

  internal static unsafe uint biq(std.au* s)
  {
    // Counts 52-byte elements: 104 bytes give 2.
    return (uint) ((*(int*) ((nint) s + 4) - *(int*) s) / 52);
  }

  internal static unsafe void bis(std.bl* s, ch.infoteamsoftware.sila.serviceprovider.cParameter* _Ptr,
    uint __unnamed001)
  {
    Module1.delete((void*) _Ptr);
  }

  internal static unsafe void biv(std.bo* s)
  {
    if (*(int*) s != 0)
    {
      Module1.dbt((std._Container_base0*) s);
      Module1.delete((void*) *(int*) s);
    }
    *(int*) s = 0;
    *(int*) ((nint) s + 4) = 0;
    *(int*) ((nint) s + 8) = 0;
  }

  /// <summary>
  /// All three words are zeroed, which gives an empty array; _Al is not read.
  /// </summary>
  internal static unsafe std.bq* biw(std.bq* s, std.bp* _Al)
  {
    *(int*) s = 0;
    *(int*) ((nint) s + 4) = 0;
    *(int*) ((nint) s + 8) = 0;
    return s;
  }

  internal static unsafe void bix(std.bq* s)
  {
  }

  [SpecialName]
  internal static unsafe std.bp* biy(std.bp* s, std.bp* t)
  {
    return s;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bja(std.ao* s, sbyte* _Ptr)
  {
    // True only when _Ptr points into the current contents [buffer, buffer+length). A null pointer
    // gives false.
    if (_Ptr != null)
    {
      uint capacity = (uint) *(int*) ((nint) s + 20);
      sbyte* buf;
      // The data lives behind the first word when the value at +20 is 16 or more, and inline in
      // the object otherwise.
      if (16U <= capacity)
        buf = (sbyte*) *(int*) s;
      else
        buf = (sbyte*) s;
      if ((nuint) (nint) _Ptr >= (nuint) (nint) buf)
      {
        if (16U <= capacity)
          buf = (sbyte*) *(int*) s;
        else
          buf = (sbyte*) s;
        // The terminator position is excluded. With an inline length of 3, s+2 gives true and s+3
        // gives false.
        if ((nuint) (*(int*) ((nint) s + 16) + (nint) buf) > (nuint) (nint) _Ptr)
          return true;
      }
    }
    return false;
  }

  internal static unsafe uint bjc(std.bo* s)
  {
    // Gives the same fixed count for every s; the argument is not read.
    return 1073741823U;
  }

  internal static unsafe void bjd(std.bo* s, int* _First, int* _Last)
  {
  }

  internal static unsafe void bjf(std.bp* s, int* _Ptr, uint __unnamed001)
  {
    Module1.delete((void*) _Ptr);
  }

  internal static unsafe int* bjg(std.bp* s, uint _Count)
  {
    // Ignores s and forwards the count to bjq with 0.
    return Module1.bjq(_Count, 0);
  }

  internal static unsafe std.am* bjh(std.am* s, int* _Parg, std._Container_base0* _Pvector)
  {
    *(int*) s = (int) _Parg;
    return s;
  }

  internal static unsafe std.ao* bjk(std.ao* _Arg)
  {
    return _Arg;
  }

  internal static unsafe void bjl(std.bl* _Alval, ch.infoteamsoftware.sila.serviceprovider.cParameter* _Pdest,
    ch.infoteamsoftware.sila.serviceprovider.cParameter* _Src)
  {
    // Builds a copy at _Pdest with byt; a null _Pdest is skipped but still counts as success.
    bool copied = false;
    try
    {
      if (_Pdest != null)
        Module1.byt(_Pdest, _Src);
      copied = true;
    }
    finally
    {
      if (!copied)
        Module1.delete((void*) _Pdest, (void*) _Pdest);
    }
  }

  internal static unsafe int* bjn(std.bo* s, std.am _First, std.am _Last, int* _Ptr)
  {
    std._Nonscalar_ptr_iterator_tag _Tag = new std._Nonscalar_ptr_iterator_tag();
    // The block at s+12 is passed to bkc as the allocator argument, with the tag choosing its
    // overload.
    return Module1.bkc(_First, _Last, _Ptr, (std.bp*) ((nint) s + 12L), _Tag);
  }

  internal static unsafe ch.infoteamsoftware.sila.serviceprovider.cParameter* bjo(std.au* s,
    ch.infoteamsoftware.sila.serviceprovider.cParameter* _First, ch.infoteamsoftware.sila.serviceprovider.cParameter* _Last,
    ch.infoteamsoftware.sila.serviceprovider.cParameter* _Ptr)
  {
    std._Nonscalar_ptr_iterator_tag _Tag = new std._Nonscalar_ptr_iterator_tag();
    // Same as bjn for 52-byte elements, passing s+12 and 0 to bkd.
    return Module1.bkd(_First, _Last, _Ptr, (std.bl*) ((nint) s + 12L), 0, _Tag);
  }

  internal static unsafe void bjs(std.bu* s)
  {
    // Works on the sub-object at s+80: bju runs first, then dcb.
    std.bu* fsw = (std.bu*) ((nint) s + 80L);
    Module1.bju(fsw);
    Module1.dcb((std.az*) fsw);
  }

  internal static unsafe std.ao* bif(std.ao* s, sbyte* _Ptr)
  {
    // Same length scan as bfd before the counted bif overload.
    sbyte* numPtr = _Ptr;
    if (*_Ptr != (sbyte) 0)
    {
      do
      {
        numPtr = (sbyte*) ((nint) numPtr + 1);
      }
      while (*numPtr != (sbyte) 0);
    }
    int _Count = (int) ((nint) numPtr - (nint) _Ptr);
    return Module1.bif(s, _Ptr, (uint) _Count);
  }

  internal static unsafe std.ao* bka(std.ao* _Arg)
  {
    return _Arg;
  }

  internal static unsafe std._Scalar_ptr_iterator_tag bkb(int* s, int* t)
  {
    return new std._Scalar_ptr_iterator_tag();
  }

  internal static unsafe int* bkf(std.am* s)
  {
    return (int*) *(int*) s;
  }

  internal static unsafe std.am* bkg(std.am* s)
  {
    *(int*) s = *(int*) s + 4;
    return s;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bkh(std.am* s, std.am* _Right)
  {
    // Two positions differ when their stored pointers differ.
    return *(int*) s != *(int*) _Right;
  }

  internal static unsafe void bki(std.bp* _Alval, int* _Pdest, int* _Src)
  {
    bool copied = false;
    try
    {
      // A plain 4-byte copy; a null destination is skipped.
      if (_Pdest != null)
        *_Pdest = *_Src;
      copied = true;
    }
    finally
    {
      if (!copied)
        Module1.delete((void*) _Pdest, (void*) _Pdest);
    }
  }

  /// <summary>
  /// Each of these setters writes one flag byte in the command object: bkx sets +7, bky sets +4,
  /// and bqv/bqw set and clear +5.
  /// </summary>
  internal static unsafe void bkx(ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s)
  {
    *(sbyte*) ((nint) s + 7) = (sbyte) 1;
  }

  internal static unsafe void bky(ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s)
  {
    *(sbyte*) ((nint) s + 4) = (sbyte) 1;
  }

  internal static unsafe void bnh(msclr.interop.details.dt* s)
  {
    // Passes the object's first word to dda.
    Module1.dda(*(int*) s);
  }

  /// <summary>
  /// Releases the string's buffer and resets it. If bit 1 of t is set, the object itself is also
  /// handed to delete. s is returned in both cases.
  /// </summary>
  internal static unsafe void* bpx(std.ao* s, uint t)
  {
    if (16U <= (uint) *(int*) ((nint) s + 20))
      Module1.delete((void*) *(int*) s);
    *(int*) ((nint) s + 20) = 15;
    *(int*) ((nint) s + 16) = 0;
    *(sbyte*) s = (sbyte) 0;
    if ((t & 1U) != 0U)
      Module1.delete((void*) s);
    return (void*) s;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bqs(ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s)
  {
    return true;
  }

  internal static unsafe void bqt(ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s,
    ch.infoteamsoftware.sila.serviceprovider.iEventSender* pEventSender_i)
  {
    *(int*) ((nint) s + 8) = (int) pEventSender_i;
  }

  internal static unsafe ch.infoteamsoftware.sila.serviceprovider.iEventSender* bqu(
    ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s)
  {
    return (ch.infoteamsoftware.sila.serviceprovider.iEventSender*) *(int*) ((nint) s + 8);
  }

  internal static unsafe void bqv(ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s)
  {
    *(sbyte*) ((nint) s + 5) = (sbyte) 1;
  }

  internal static unsafe void bqw(ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s)
  {
    *(sbyte*) ((nint) s + 5) = (sbyte) 0;
  }

  internal static unsafe ch.infoteamsoftware.sila.serviceprovider.cConfiguration* bqx(
    ch.infoteamsoftware.sila.serviceprovider.cMandatoryCommand* s)
  {
    // Reads the configuration pointer from the word at +40.
    return (ch.infoteamsoftware.sila.serviceprovider.cConfiguration*) *(int*) ((nint) s + 40);
  }

  internal static unsafe double brb(Quasavel.CodeReader.SilaProvider.Plugin.Initialize* s)
  {
    // The value is fixed at 1.0 for every object.
    return 1.0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool brh(ch.infoteamsoftware.sila.serviceprovider.cCommand* s)
  {
    return false;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bri(ch.infoteamsoftware.sila.serviceprovider.cCommand* s)
  {
    return false;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool brj(ch.infoteamsoftware.sila.serviceprovider.cCommand* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool brk(ch.infoteamsoftware.sila.serviceprovider.cCommand* s)
  {
    return false;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool brq(Quasavel.CodeReader.SilaProvider.Plugin.Delay* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool brr(Quasavel.CodeReader.SilaProvider.Plugin.Delay* s)
  {
    return false;
  }

  internal static unsafe double bgi(Quasavel.CodeReader.SilaProvider.Plugin.Delay* s)
  {
    // Fixed at 10.0; the pointer is not read.
    return 10.0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bry(Quasavel.CodeReader.SilaProvider.Plugin.GetParameters* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool brz(Quasavel.CodeReader.SilaProvider.Plugin.GetParameters* s)
  {
    return false;
  }

  internal static unsafe double bsc(Quasavel.CodeReader.SilaProvider.Plugin.GetParameters* s)
  {
    // The GetParameters and SetParameters getters both return the fixed value 0.1.
    return 0.1;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bsh(Quasavel.CodeReader.SilaProvider.Plugin.SetParameters* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bsi(Quasavel.CodeReader.SilaProvider.Plugin.SetParameters* s)
  {
    return false;
  }

  internal static unsafe double bsm(Quasavel.CodeReader.SilaProvider.Plugin.SetParameters* s)
  {
    return 0.1;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bsr(Quasavel.CodeReader.SilaProvider.Plugin.ReadCamera* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bss(Quasavel.CodeReader.SilaProvider.Plugin.ReadCamera* s)
  {
    return false;
  }

  internal static unsafe double bsw(Quasavel.CodeReader.SilaProvider.Plugin.ReadCamera* s)
  {
    // Fixed at 15.0; the ReadCamera getters ignore their argument.
    return 15.0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool btb(Quasavel.CodeReader.SilaProvider.Plugin.ReadMultipleCodes* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool btc(Quasavel.CodeReader.SilaProvider.Plugin.ReadMultipleCodes* s)
  {
    return false;
  }

  internal static unsafe double btf(Quasavel.CodeReader.SilaProvider.Plugin.ReadMultipleCodes* s)
  {
    // ReadMultipleCodes, ReadCode and IDR_RunProfile all return 5.5 from this kind of getter.
    return 5.5;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool btk(Quasavel.CodeReader.SilaProvider.Plugin.StoreImage* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool btl(Quasavel.CodeReader.SilaProvider.Plugin.StoreImage* s)
  {
    return false;
  }

  internal static unsafe double btp(Quasavel.CodeReader.SilaProvider.Plugin.StoreImage* s)
  {
    // StoreImage and IDR_StoreImage both return 2.0.
    return 2.0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool btu(Quasavel.CodeReader.SilaProvider.Plugin.ReadCode* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool btv(Quasavel.CodeReader.SilaProvider.Plugin.ReadCode* s)
  {
    return false;
  }

  internal static unsafe double bty(Quasavel.CodeReader.SilaProvider.Plugin.ReadCode* s)
  {
    return 5.5;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bud(Quasavel.CodeReader.SilaProvider.Plugin.IDR_RunProfile* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bue(Quasavel.CodeReader.SilaProvider.Plugin.IDR_RunProfile* s)
  {
    return false;
  }

  internal static unsafe double buh(Quasavel.CodeReader.SilaProvider.Plugin.IDR_RunProfile* s)
  {
    return 5.5;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bum(Quasavel.CodeReader.SilaProvider.Plugin.IDR_StoreImage* s)
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool bun(Quasavel.CodeReader.SilaProvider.Plugin.IDR_StoreImage* s)
  {
    return false;
  }

  internal static unsafe double bur(Quasavel.CodeReader.SilaProvider.Plugin.IDR_StoreImage* s)
  {
    return 2.0;
  }

  internal static int getEngineVersion()
  {
    return 1;
  }

  /// <summary>
  /// Appends a copy of a string to an array of 28-byte string elements, using the same alias check
  /// as bgy.
  /// </summary>
  internal static unsafe void buw(std.be* s, std.ao* _Val)
  {
    uint currentLast = (uint) *(int*) ((nint) s + 4);
    if ((nuint) (nint) _Val < currentLast && (uint) *(int*) s <= (nuint) (nint) _Val)
    {
      // Stored as an index because bvb may move the storage. For example, _Val = first+56 gives
      // index 2.
      nint index = ((nint) _Val - *(int*) s) / 28;
      if ((int) currentLast == *(int*) ((nint) s + 8))
        Module1.bvb(s, 1U);
      std.ao* _Right = (std.ao*) (index * 28 + *(int*) s);
      std.ao* last = (std.ao*) *(int*) ((nint) s + 4);
      bool copied = false;
      try
      {
        // The new slot gets the empty state first so that bhi can read its fields.
        if (last != null)
        {
          *(int*) ((nint) last + 20) = 15;
          *(int*) ((nint) last + 16) = 0;
          *(sbyte*) last = (sbyte) 0;
          Module1.bhi(last, _Right, 0U, uint.MaxValue);
        }
        copied = true;
      }
      finally
      {
        if (!copied)
          Module1.delete((void*) last, (void*) last);
      }
      *(int*) ((nint) s + 4) = *(int*) ((nint) s + 4) + 28;
    }
    else
    {
      if ((int) currentLast == *(int*) ((nint) s + 8))
        Module1.bvb(s, 1U);
      void* slot = (void*) *(int*) ((nint) s + 4);
      bool copied = false;
      try
      {
        if (slot != null)
        {
          *(int*) ((nint) slot + 20) = 15;
          *(int*) ((nint) slot + 16) = 0;
          *(sbyte*) slot = (sbyte) 0;
          Module1.bhi((std.ao*) slot, _Val, 0U, uint.MaxValue);
        }
        copied = true;
      }
      finally
      {
        if (!copied)
          Module1.delete(slot, slot);
      }
      *(int*) ((nint) s + 4) = *(int*) ((nint) s + 4) + 28;
    }
  }

  /// <summary>
  /// Appends a 4-byte command pointer. An argument that points into the array is turned into an
  /// index with &gt;&gt;2 before bvd grows the array.
  /// </summary>
  internal static unsafe void bux(std.bg* s, ch.infoteamsoftware.sila.serviceprovider.cCommand** _Val)
  {
    uint last = (uint) *(int*) ((nint) s + 4);
    if ((nuint) (nint) _Val < last && (uint) *(int*) s <= (nuint) (nint) _Val)
    {
      nint index = ((nint) _Val - *(int*) s) >> 2;
      if ((int) last == *(int*) ((nint) s + 8))
        Module1.bvd(s, 1U);
      ch.infoteamsoftware.sila.serviceprovider.cCommand** _Src = (ch.infoteamsoftware.sila.serviceprovider.cCommand**) (index * 4 + *(int*) s);
      ch.infoteamsoftware.sila.serviceprovider.cCommand** _Newlast = (ch.infoteamsoftware.sila.serviceprovider.cCommand**) *(int*) ((nint) s + 4);
      bool copied = false;
      try
      {
        // Only the pointer value is copied; the command object it points to is shared, not
        // duplicated.
        if (_Newlast != null)
          *(int*) _Newlast = *(int*) _Src;
        copied = true;
      }
      finally
      {
        if (!copied)
          Module1.delete((void*) _Newlast, (void*) _Newlast);
      }
      *(int*) ((nint) s + 4) = *(int*) ((nint) s + 4) + 4;
    }
    else
    {
      if ((int) last == *(int*) ((nint) s + 8))
        Module1.bvd(s, 1U);
      ch.infoteamsoftware.sila.serviceprovider.cCommand** _Left = (ch.infoteamsoftware.sila.serviceprovider.cCommand**) *(int*) ((nint) s + 4);
      bool copied = false;
      try
      {
        if (_Left != null)
          *(int*) _Left = *(int*) _Val;
        copied = true;
      }
      finally
      {
        if (!copied)
          Module1.delete((void*) _Left, (void*) _Left);
      }
      *(int*) ((nint) s + 4) = *(int*) ((nint) s + 4) + 4;
    }
  }
}
