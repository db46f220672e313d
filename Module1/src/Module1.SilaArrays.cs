/*
 * Implements vector-style containers over raw memory for string, int-wrapper and plain int
 * elements, along with small accessors that read fields at fixed byte offsets. Each vector keeps
 * three element pointers (first, last, end) at bytes 0, 4 and 8 and an allocator at byte 12.
 * Element counts come from byte distances divided by the element size: 32 bytes per string, 8 per
 * int wrapper and 4 per plain int, while parameters are reached at a 52-byte stride. Array
 * wrappers hold a base part at byte 0, a vector at byte 4 and a stored length at byte 20.
 * Assignment reuses existing storage when it is large enough and reallocates otherwise, and
 * push-back grows the vector through ReserveForGrowth and GrowTo, with extra care when the pushed
 * value already lives inside the vector.
 */
using System.Runtime.InteropServices;
using ch.infoteamsoftware.sila.serviceprovider;

internal unsafe partial class Module1
{
    /// <summary>
    /// Passes left, a start of 0 and the 32-bit value stored 16 bytes into left to bzt, together
    /// with two values taken from right through dfm and bgq; the result is returned unchanged, and
    /// StringEquals treats zero as equal.
    /// </summary>
    internal static int CompareString(std.ao* left, std.ao* right)
    {
        return bzt(left, 0u, *(uint*)((byte*)left + 16), dfm(right), bgq(right));
    }

    /// <summary>
    /// Reads the int at byte 4 of the value; GetSecondValue reads byte 8, so the first four bytes
    /// are never read by these accessors.
    /// </summary>
    internal static int GetFirstValue(bi* value)
    {
        return *(int*)((byte*)value + 4);
    }

    internal static int GetSecondValue(bi* value)
    {
        return *(int*)((byte*)value + 8);
    }

    /// <summary>
    /// Reads the double at byte 8, and GetSecondDouble reads byte 16, so the two doubles sit next
    /// to each other after an 8-byte prefix.
    /// </summary>
    internal static double GetFirstDouble(fc* value)
    {
        return *(double*)((byte*)value + 8);
    }

    internal static double GetSecondDouble(fc* value)
    {
        return *(double*)((byte*)value + 16);
    }

    /// <summary>
    /// Stores the parameter pointer in the iterator's first word and returns the same iterator so
    /// the call can be chained.
    /// </summary>
    internal static std.eh* InitParameterIterator(std.eh* iterator, cParameter* pointer)
    {
        *(cParameter**)iterator = pointer;
        return iterator;
    }

    /// <summary>
    /// Checked access. Positions at or past the size go to ParameterVectorOutOfRange. Parameters are 52 bytes apart.
    /// </summary>
    internal static cParameter* ParameterAt(std.au* vector, uint position)
    {
        if (biq(vector) <= position)
        {
            ParameterVectorOutOfRange(vector);
        }

        // The element address is the block start stored in the vector's first word plus position
        // times 52; for example, position 3 lands 156 bytes in.
        return (cParameter*)(*(byte**)vector + position * 52u);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringEquals(std.ao* left, std.ao* right)
    {
        // Any nonzero result from CompareString, whatever its sign, counts as not equal.
        return CompareString(left, right) == 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringArrayIsValid(cArrayOfString* array)
    {
        // Returns true for every argument, including null; the array is never inspected.
        return true;
    }

    internal static cArrayOfString* AssignStringArray(cArrayOfString* destination, cArrayOfString* source)
    {
        // Copies in a fixed order: first the base part, then the string vector at byte 4, then the
        // int at byte 20. That length is copied as stored and is not recomputed from the vector's
        // element count.
        AssignBase((cBase*)destination, (cBase*)source);
        AssignStringVector((std.fg*)((byte*)destination + 4), (std.fg*)((byte*)source + 4));
        *(int*)((byte*)destination + 20) = *(int*)((byte*)source + 20);
        return destination;
    }

    internal static int GetStringArrayLength(cArrayOfString* array)
    {
        // Returns the stored int at byte 20, which AssignStringArray copies separately from the
        // vector contents.
        return *(int*)((byte*)array + 20);
    }

    internal static std.fg* AssignStringVector(std.fg* vector, std.fg* right)
    {
        // When the source and target are the same vector, nothing is done and the vector is
        // returned unchanged.
        if (vector != right)
        {
            cString** first = (cString**)vector;
            cString** last = (cString**)((byte*)vector + 4);
            cString** end = (cString**)((byte*)vector + 8);
            cString** rightFirst = (cString**)right;
            cString** rightLast = (cString**)((byte*)right + 4);

            dbt((std._Container_base0*)vector);
            // An empty source empties the vector through StringVectorClear.
            if (StringVectorSize(right) == 0u)
            {
                StringVectorClear(vector);
            }
            else if (StringVectorSize(right) <= StringVectorSize(vector))
            {
                // Case where the source is no longer than the target: the source's elements are
                // assigned over the first ones and the surplus tail is destroyed, keeping the
                // storage. For example, with a target of size 5 and a source of size 3, elements 0
                // to 2 are assigned, 3 and 4 are destroyed, and last becomes first plus 96.
                cString* newLast = CopyStrings(*rightFirst, *rightLast, *first);
                StringVectorDestroy(vector, newLast, *last);
                *last = (cString*)((byte*)*first + StringVectorSize(right) * 32u);
            }
            else if (StringVectorSize(right) <= StringVectorCapacity(vector))
            {
                // Case where the source fits the spare capacity: the first
                // StringVectorSize(vector) source elements are assigned over live slots, and the
                // rest are constructed from last onward. For example, with target size 2, capacity
                // 4 and source size 3, middle is the source start plus 64, two elements are
                // assigned and one is constructed.
                cString* middle = (cString*)((byte*)*rightFirst + StringVectorSize(vector) * 32u);
                CopyStrings(*rightFirst, middle, *first);
                *last = StringVectorUninitializedCopy(vector, middle, *rightLast, *last);
            }
            else
            {
                // Case where the source exceeds capacity: all old elements are destroyed and the
                // block is freed, with its element count taken as (end - first) / 32. Only then is
                // a new block bought whose capacity exactly equals the source size, with no growth
                // slack.
                if (*first != null)
                {
                    StringVectorDestroy(vector, *first, *last);
                    StringAllocatorDeallocate((std.fh*)((byte*)vector + 12), *first, (uint)(((byte*)*end - (byte*)*first) >> 5));
                }

                // The source size is nonzero in this branch, so StringVectorBuy does not take its
                // zero-capacity path; on success the source is constructed into the raw new block.
                if (StringVectorBuy(vector, StringVectorSize(right)))
                {
                    *last = StringVectorUninitializedCopy(vector, *rightFirst, *rightLast, *first);
                }
            }
        }

        return vector;
    }

    internal static uint StringVectorSize(std.fg* vector)
    {
        // The byte distance from first to last is shifted right by 5 to divide by the 32-byte
        // element size; 96 bytes gives 3.
        return (uint)((*(byte**)((byte*)vector + 4) - *(byte**)vector) >> 5);
    }

    /// <summary>
    /// Checked access. Out-of-range positions go to StringVectorOutOfRange. StringVectorElement below does no check.
    /// </summary>
    internal static cString* StringVectorAt(std.fg* vector, uint position)
    {
        if (StringVectorSize(vector) <= position)
        {
            StringVectorOutOfRange(vector);
        }

        return (cString*)(*(byte**)vector + position * 32u);
    }

    internal static cString* StringVectorElement(std.fg* vector, uint position)
    {
        // Unlike StringVectorAt, this accepts any position and simply returns the computed
        // address.
        return (cString*)(*(byte**)vector + position * 32u);
    }

    internal static void StringVectorPushBack(std.fg* vector, cString* value)
    {
        cString** first = (cString**)vector;
        cString** last = (cString**)((byte*)vector + 4);
        cString** end = (cString**)((byte*)vector + 8);
        std.fh* allocator = (std.fh*)((byte*)vector + 12);

        // A value that lives inside this vector must be located by index before growing, because
        // StringVectorReserveForGrowth may move every element to a new block and leave value
        // pointing into freed memory.
        if (StringVectorInside(vector, StringAddressOf(value)))
        {
            // The index is the value's byte offset from first divided by 32; a value at first plus
            // 64 gives index 2.
            uint index = (uint)(((byte*)StringAddressOf(value) - (byte*)*first) >> 5);
            if (*last == *end)
            {
                StringVectorReserveForGrowth(vector, 1u);
            }

            StringVectorOrphanRange(vector, *last, *last);
            // Copies from first + index * 32, read after any reallocation, so the source is the
            // element's current location rather than the old pointer; last then advances one
            // 32-byte slot.
            ConstructStringFromElement(allocator, *last, (cString*)((byte*)*first + index * 32u));
            *last = (cString*)((byte*)*last + 32);
        }
        else
        {
            // A value from outside the vector stays valid across growth, so it is copied straight
            // into the slot at last once there is room.
            if (*last == *end)
            {
                StringVectorReserveForGrowth(vector, 1u);
            }

            StringVectorOrphanRange(vector, *last, *last);
            ConstructStringFromValue(allocator, *last, value);
            *last = (cString*)((byte*)*last + 32);
        }
    }

    internal static uint StringVectorCapacity(std.fg* vector)
    {
        // Capacity counts every slot from first to end, including those not yet constructed beyond
        // last.
        return (uint)((*(byte**)((byte*)vector + 8) - *(byte**)vector) >> 5);
    }

    internal static std.fi* StringVectorBegin(std.fg* vector, std.fi* iterator)
    {
        // The mutable iterator is built by the same routine as the const one, which records the
        // element pointer and the owning vector.
        StringIteratorConstruct(iterator, *(cString**)vector, (std._Container_base0*)vector);
        return iterator;
    }

    internal static std.ff* StringVectorBegin(std.fg* vector, std.ff* iterator)
    {
        StringConstIteratorConstruct(iterator, *(cString**)vector, (std._Container_base0*)vector);
        return iterator;
    }

    internal static std.fi* StringVectorEnd(std.fg* vector, std.fi* iterator)
    {
        StringIteratorConstruct(iterator, *(cString**)((byte*)vector + 4), (std._Container_base0*)vector);
        return iterator;
    }

    internal static std.ff* StringVectorEnd(std.fg* vector, std.ff* iterator)
    {
        StringConstIteratorConstruct(iterator, *(cString**)((byte*)vector + 4), (std._Container_base0*)vector);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringVectorBuy(std.fg* vector, uint capacity)
    {
        // All three pointers are reset before anything else, so any block the vector held must
        // already have been released by the caller, as AssignStringVector does before calling.
        cString** first = (cString**)vector;
        cString** last = (cString**)((byte*)vector + 4);
        cString** end = (cString**)((byte*)vector + 8);

        *first = null;
        *last = null;
        *end = null;

        // A zero capacity leaves the vector empty with null pointers and reports false.
        if (capacity == 0u)
        {
            return false;
        }

        // Requests above the maximum size go to StringVectorTooLong instead of the allocator.
        if (StringVectorMaxSize(vector) < capacity)
        {
            StringVectorTooLong(vector);
        }
        else
        {
            *first = StringAllocatorAllocate((std.fh*)((byte*)vector + 12), capacity);
            *last = *first;
            *end = (cString*)((byte*)*first + capacity * 32u);
        }

        // On allocation, first and last both point at the new block, and end sits capacity * 32
        // bytes past it; a capacity of 4 puts end at first plus 128. The result is true for any
        // nonzero capacity.
        return true;
    }

    internal static void StringVectorDestroy(std.fg* vector, cString* first, cString* last)
    {
        DestroyStrings(first, last, (std.fh*)((byte*)vector + 12));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringVectorInside(std.fg* vector, cString* pointer)
    {
        // The test is against the half-open range from first up to last, so slots in the spare
        // capacity between last and end count as outside.
        return pointer < *(cString**)((byte*)vector + 4) && *(cString**)vector <= pointer;
    }

    internal static void StringVectorReserveForGrowth(std.fg* vector, uint count)
    {
        uint size = StringVectorSize(vector);
        // Written as max - count < size rather than size + count > max, so the check itself cannot
        // overflow uint. StringVectorTooLong is reached when the request is too long.
        if (StringVectorMaxSize(vector) - count < size)
        {
            StringVectorTooLong(vector);
        }
        else
        {
            // After the overflow guard, the vector is reallocated only when size + count exceeds
            // the current capacity, and StringVectorGrowTo picks the new capacity.
            size = size + count;
            if (size > StringVectorCapacity(vector))
            {
                StringVectorReserve(vector, StringVectorGrowTo(vector, size));
            }
        }
    }

    internal static void StringVectorTidy(std.fg* vector)
    {
        cString** first = (cString**)vector;
        cString** last = (cString**)((byte*)vector + 4);
        cString** end = (cString**)((byte*)vector + 8);

        // Elements are destroyed and the block is freed only when a block exists; the pointers are
        // nulled either way, so calling Tidy again is harmless.
        if (*first != null)
        {
            dbt((std._Container_base0*)vector);
            StringVectorDestroy(vector, *first, *last);
            StringAllocatorDeallocate((std.fh*)((byte*)vector + 12), *first, (uint)(((byte*)*end - (byte*)*first) >> 5));
        }

        *first = null;
        *last = null;
        *end = null;
    }

    /// <summary>
    /// Has an empty body, so the calls in the push-back paths have no effect.
    /// </summary>
    internal static void StringVectorOrphanRange(std.fg* vector, cString* first, cString* last)
    {
    }

    /// <summary>
    /// Starts a vector value with all three pointers zeroed at bytes 0, 4 and 8; copying the
    /// allocator at byte 12 leaves it untouched.
    /// </summary>
    internal static std.fj* StringVectorValConstruct(std.fj* value, std.fh* allocator)
    {
        CopyStringAllocator((std.fh*)((byte*)value + 12), allocator);
        *(int*)value = 0;
        *(int*)((byte*)value + 4) = 0;
        *(int*)((byte*)value + 8) = 0;
        return value;
    }

    internal static void StringVectorValDestroy(std.fj* value)
    {
    }

    /// <summary>
    /// Both allocator helpers return the target as given and copy no state.
    /// </summary>
    internal static std.fh* ConstructStringAllocator(std.fh* allocator)
    {
        return allocator;
    }

    internal static std.fh* CopyStringAllocator(std.fh* allocator, std.fh* source)
    {
        return allocator;
    }

    /// <summary>
    /// The count is not used; the block is released with delete regardless of its size.
    /// </summary>
    internal static void StringAllocatorDeallocate(std.fh* allocator, cString* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static uint StringVectorMaxSize(std.fg* vector)
    {
        // The limit comes from the allocator at byte 12 and bounds both StringVectorBuy and
        // StringVectorReserveForGrowth.
        return StringAllocatorMaxSize((std.fh*)((byte*)vector + 12));
    }

    internal static uint StringVectorGrowTo(std.fg* vector, uint count)
    {
        uint capacity = StringVectorCapacity(vector);
        // Grows capacity by half, falling back to 0 when adding half would pass the maximum size,
        // and then raises the result to at least count. For example, capacity 4 becomes 6,
        // capacity 1 becomes 1 and is raised to a requested 2, and capacity 0 becomes 0 and is
        // raised to 1.
        capacity = StringVectorMaxSize(vector) - capacity / 2u < capacity ? 0u : capacity + capacity / 2u;
        if (capacity < count)
        {
            capacity = count;
        }

        return capacity;
    }

    internal static cString* StringAllocatorAllocate(std.fh* allocator, uint count)
    {
        // The returned pointer becomes the vector's first element, and the caller derives end from
        // it as count * 32 bytes further on.
        return cnh(count, 0);
    }

    internal static std.ff* StringConstIteratorConstruct(std.ff* iterator, cString* pointer, std._Container_base0* vector)
    {
        *(cString**)iterator = pointer;
        // The element pointer is kept in the iterator's first word, and StringConstIteratorValue,
        // StringConstIteratorIncrement and StringConstIteratorEquals all read that word.
        bfh((std._Iterator_base0*)iterator, (void*)vector);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringConstIteratorNotEqual(std.ff* iterator, std.ff* right)
    {
        return !StringConstIteratorEquals(iterator, right);
    }

    internal static std.fi* StringIteratorConstruct(std.fi* iterator, cString* pointer, std._Container_base0* vector)
    {
        StringConstIteratorConstruct((std.ff*)iterator, pointer, vector);
        return iterator;
    }

    internal static uint StringAllocatorMaxSize(std.fh* allocator)
    {
        uint count = 134217727u;
        // The constant is positive, so the conditional always returns it and the fallback of 1 is
        // never chosen.
        return 0u < count ? count : 1u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringConstIteratorEquals(std.ff* iterator, std.ff* right)
    {
        // StringConstIteratorCompat has an empty body, so equality comes down to comparing the two
        // element pointers.
        StringConstIteratorCompat(iterator, right);
        return *(cString**)iterator == *(cString**)right;
    }

    internal static void StringConstIteratorCompat(std.ff* iterator, std.ff* right)
    {
    }

    internal static cString* StringVectorCopyIterators(std.fg* vector, std.ff first, std.ff last, cString* pointer)
    {
        return cnk(first, last, pointer, (std.fh*)((byte*)vector + 12));
    }

    internal static cString* CopyStrings(cString* first, cString* last, cString* destination)
    {
        // The category is always the default tag and serves only to select the four-argument
        // overload.
        std._Nonscalar_ptr_iterator_tag category = GetIteratorCategory(first, destination);
        return CopyStrings(first, last, destination, category);
    }

    internal static cString* StringVectorUninitializedCopy(std.fg* vector, cString* first, cString* last, cString* pointer)
    {
        // Constructs copies into raw slots starting at pointer, using the allocator at byte 12,
        // and returns the end of the constructed range; callers store that result in last.
        return UninitializedCopyStrings(first, last, pointer, (std.fh*)((byte*)vector + 12));
    }

    internal static cString* StringAddressOf(cString* value)
    {
        return value;
    }

    internal static void ConstructStringFromElement(std.fh* allocator, cString* destination, cString* source)
    {
        // StringReference returns its argument unchanged, so cno receives the source element
        // pointer directly.
        cno(allocator, destination, StringReference(source));
    }

    internal static void ConstructStringFromValue(std.fh* allocator, cString* destination, cString* source)
    {
        // StringValue returns its argument unchanged, so the new element is copy-constructed
        // straight from source through CopyConstructString.
        StringAllocatorConstructElement(allocator, destination, StringValue(source));
    }

    internal static cString* MoveStrings(cString* first, cString* last, cString* destination)
    {
        std._Nonscalar_ptr_iterator_tag category = GetIteratorCategory(first, destination);
        return MoveStrings(first, last, destination, category);
    }

    internal static void DestroyStrings(cString* first, cString* last, std.fh* allocator)
    {
        std._Nonscalar_ptr_iterator_tag category = GetIteratorCategory(first, last);
        DestroyStrings(first, last, allocator, category);
    }

    internal static cString* StringVectorUninitializedMove(std.fg* vector, cString* first, cString* last, cString* pointer)
    {
        return UninitializedMoveStrings(first, last, pointer, (std.fh*)((byte*)vector + 12));
    }

    internal static void StringAllocatorConstructElement(std.fh* allocator, cString* pointer, cString* value)
    {
        CopyConstructString(pointer, value);
    }

    internal static std._Nonscalar_ptr_iterator_tag GetIteratorCategory(cString* first, cString* second)
    {
        // Both arguments are ignored and the default tag is returned.
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static cString* CopyStrings(cString* first, cString* last, cString* destination, std._Nonscalar_ptr_iterator_tag category)
    {
        while (first != last)
        {
            // Each step assigns into a destination element that must already be constructed; raw
            // slots go through UninitializedCopyStrings instead. The returned pointer is one slot
            // past the last one written, or destination itself when the range is empty.
            AssignString(destination, first);
            destination = (cString*)((byte*)destination + 32);
            first = (cString*)((byte*)first + 32);
        }

        return destination;
    }

    internal static cString* UninitializedCopyStrings(cString* first, cString* last, cString* destination, std.fh* allocator)
    {
        std._Nonscalar_ptr_iterator_tag category = GetIteratorCategory(first, destination);
        // Forwards the range, destination, allocator and the default tag to cnu, returning its
        // result.
        return cnu(first, last, destination, allocator, category);
    }

    internal static cString* StringReference(cString* value)
    {
        return value;
    }

    internal static cString* StringValue(cString* value)
    {
        return value;
    }

    internal static cString* MoveStrings(cString* first, cString* last, cString* destination, std._Nonscalar_ptr_iterator_tag category)
    {
        while (first != last)
        {
            // StringMoveSource returns the pointer unchanged, so each step makes the same
            // AssignString call as CopyStrings.
            AssignString(destination, StringMoveSource(first));
            destination = (cString*)((byte*)destination + 32);
            first = (cString*)((byte*)first + 32);
        }

        return destination;
    }

    internal static void DestroyStrings(cString* first, cString* last, std.fh* allocator, std._Nonscalar_ptr_iterator_tag category)
    {
        while (first != last)
        {
            // Runs DestructString on each 32-byte element in place; the memory is not released
            // here, as StringVectorTidy and AssignStringVector free it separately.
            DestroyStringElement(allocator, first);
            first = (cString*)((byte*)first + 32);
        }
    }

    internal static cString* UninitializedMoveStrings(cString* first, cString* last, cString* destination, std.fh* allocator)
    {
        std._Nonscalar_ptr_iterator_tag category = GetIteratorCategory(first, destination);
        // StringValueTypeTag always yields null, and that null is passed to cny along with the
        // range, destination and allocator.
        return cny(first, last, destination, allocator, StringValueTypeTag(first), category);
    }

    internal static std._Nonscalar_ptr_iterator_tag GetConstIteratorCategory(std.ff* iterator, cString** pointer)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static cString* StringMoveSource(cString* value)
    {
        return value;
    }

    internal static void DestroyStringElement(std.fh* allocator, cString* destination)
    {
        AllocatorDestroyString(allocator, destination);
    }

    internal static cString* StringValueTypeTag(cString* value)
    {
        // Ignores its argument and always returns null.
        return null;
    }

    internal static void AllocatorDestroyString(std.fh* allocator, cString* pointer)
    {
        DestructString(pointer);
    }

    internal static cString* StringConstIteratorValue(std.ff* iterator)
    {
        // Returns the element pointer stored in the iterator's first word.
        return *(cString**)iterator;
    }

    /// <summary>
    /// Steps the stored pointer forward by one 32-byte string element.
    /// </summary>
    internal static std.ff* StringConstIteratorIncrement(std.ff* iterator)
    {
        *(cString**)iterator = (cString*)((byte*)*(cString**)iterator + 32);
        return iterator;
    }

    internal static void ConstructStringMoved(std.fh* allocator, cString* destination, cString* source)
    {
        // StringMovedValue returns the pointer unchanged, so dfu receives the source element
        // directly.
        dfu(allocator, destination, StringMovedValue(source));
    }

    internal static cString* StringMovedValue(cString* value)
    {
        return value;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IntArrayIsValid(cArrayOfInt* array)
    {
        // Returns true for every argument, including null.
        return true;
    }

    internal static void DestroyBase(dd* value)
    {
        // Treats the value as a base object and hands it to DestructBase.
        DestructBase((cBase*)value);
    }

    internal static cArrayOfInt* AssignIntArray(cArrayOfInt* destination, cArrayOfInt* source)
    {
        // Follows the same order as AssignStringArray: first the base part, then the int vector at
        // byte 4, then the stored length at byte 20.
        AssignBase((cBase*)destination, (cBase*)source);
        AssignIntVector((std.fl*)((byte*)destination + 4), (std.fl*)((byte*)source + 4));
        *(int*)((byte*)destination + 20) = *(int*)((byte*)source + 20);
        return destination;
    }

    internal static int GetIntArrayLength(cArrayOfInt* array)
    {
        return *(int*)((byte*)array + 20);
    }

    internal static std.fl* AssignIntVector(std.fl* vector, std.fl* right)
    {
        // Self-assignment is skipped; otherwise the same three cases as AssignStringVector apply
        // with 8-byte elements. For example, with a target of size 4 and a source of size 2, two
        // elements are assigned, two are destroyed, and last becomes first plus 16.
        if (vector != right)
        {
            cInt** first = (cInt**)vector;
            cInt** last = (cInt**)((byte*)vector + 4);
            cInt** end = (cInt**)((byte*)vector + 8);
            cInt** rightFirst = (cInt**)right;
            cInt** rightLast = (cInt**)((byte*)right + 4);

            dbt((std._Container_base0*)vector);
            if (IntVectorSize(right) == 0u)
            {
                IntVectorClear(vector);
            }
            else if (IntVectorSize(right) <= IntVectorSize(vector))
            {
                cInt* newLast = CopyInts(*rightFirst, *rightLast, *first);
                IntVectorDestroy(vector, newLast, *last);
                *last = (cInt*)((byte*)*first + IntVectorSize(right) * 8u);
            }
            else if (IntVectorSize(right) <= IntVectorCapacity(vector))
            {
                // Assigns over the live part and constructs the remainder in spare capacity with
                // IntVectorUninitializedCopy.
                cInt* middle = (cInt*)((byte*)*rightFirst + IntVectorSize(vector) * 8u);
                CopyInts(*rightFirst, middle, *first);
                *last = IntVectorUninitializedCopy(vector, middle, *rightLast, *last);
            }
            else
            {
                if (*first != null)
                {
                    IntVectorDestroy(vector, *first, *last);
                    // The freed element count is the byte span from first to end shifted right by
                    // 3, so a 64-byte block reports 8 elements.
                    IntAllocatorDeallocate((std.fn*)((byte*)vector + 12), *first, (uint)(((byte*)*end - (byte*)*first) >> 3));
                }

                // A nonzero source size is guaranteed here, so the new block holds exactly that
                // many elements before the source is constructed into it.
                if (IntVectorBuy(vector, IntVectorSize(right)))
                {
                    *last = IntVectorUninitializedCopy(vector, *rightFirst, *rightLast, *first);
                }
            }
        }

        return vector;
    }

    internal static std.fm* IntVectorBegin(std.fl* vector, std.fm* iterator)
    {
        // The mutable iterator records the first element pointer and the owning vector;
        // IntVectorEnd does the same with last.
        IntIteratorConstruct(iterator, *(cInt**)vector, (std._Container_base0*)vector);
        return iterator;
    }

    internal static std.fm* IntVectorEnd(std.fl* vector, std.fm* iterator)
    {
        IntIteratorConstruct(iterator, *(cInt**)((byte*)vector + 4), (std._Container_base0*)vector);
        return iterator;
    }

    internal static uint IntVectorSize(std.fl* vector)
    {
        // The byte distance is shifted right by 3 to divide by the 8-byte element size; 24 bytes
        // gives 3.
        return (uint)((*(byte**)((byte*)vector + 4) - *(byte**)vector) >> 3);
    }

    /// <summary>
    /// Checked access. Positions at or past the size go to IntVectorOutOfRange.
    /// </summary>
    internal static cInt* IntVectorAt(std.fl* vector, uint position)
    {
        if (IntVectorSize(vector) <= position)
        {
            IntVectorOutOfRange(vector);
        }

        return (cInt*)(*(byte**)vector + position * 8u);
    }

    internal static cInt* IntVectorElement(std.fl* vector, uint position)
    {
        // Unchecked counterpart of IntVectorAt; position 2 is simply first plus 16.
        return (cInt*)(*(byte**)vector + position * 8u);
    }

    /// <summary>
    /// Reads the index of a value inside the vector before IntVectorReserveForGrowth may reallocate, then copies from the
    /// new block.
    /// </summary>
    internal static void IntVectorPushBack(std.fl* vector, cInt* value)
    {
        cInt** first = (cInt**)vector;
        cInt** last = (cInt**)((byte*)vector + 4);
        cInt** end = (cInt**)((byte*)vector + 8);
        std.fn* allocator = (std.fn*)((byte*)vector + 12);

        if (IntVectorInside(vector, IntAddressOf(value)))
        {
            // For example, a value at first plus 24 gives index 3, and after any reallocation the
            // copy is taken from the new first plus 24.
            uint index = (uint)(((byte*)IntAddressOf(value) - (byte*)*first) >> 3);
            if (*last == *end)
            {
                IntVectorReserveForGrowth(vector, 1u);
            }

            IntVectorOrphanRange(vector, *last, *last);
            ConstructIntFromElement(allocator, *last, (cInt*)((byte*)*first + index * 8u));
            *last = (cInt*)((byte*)*last + 8);
        }
        else
        {
            if (*last == *end)
            {
                IntVectorReserveForGrowth(vector, 1u);
            }

            IntVectorOrphanRange(vector, *last, *last);
            // A value from outside the vector stays valid across growth, so it is constructed
            // directly at last, and last then advances 8 bytes.
            ConstructIntFromValue(allocator, *last, value);
            *last = (cInt*)((byte*)*last + 8);
        }
    }

    /// <summary>
    /// Follows the same aliasing-safe order as IntVectorPushBack, but for plain 4-byte ints, so the
    /// index is the byte offset shifted right by 2; a value at first plus 12 gives index 3.
    /// </summary>
    internal static void PushBackInt(std.bo* vector, int* value)
    {
        int** first = (int**)vector;
        int** last = (int**)((byte*)vector + 4);
        int** end = (int**)((byte*)vector + 8);
        std.bp* allocator = (std.bp*)((byte*)vector + 12);

        if (cqp(vector, crz(value)))
        {
            uint index = (uint)(((byte*)crz(value) - (byte*)*first) >> 2);
            if (*last == *end)
            {
                cqq(vector, 1u);
            }

            cqr(vector, *last, *last);
            // Because first is typed as int*, first + index and last + 1 step in whole 4-byte ints
            // rather than bytes.
            csa(allocator, *last, *first + index);
            *last = *last + 1;
        }
        else
        {
            if (*last == *end)
            {
                cqq(vector, 1u);
            }

            cqr(vector, *last, *last);
            bki(allocator, *last, value);
            *last = *last + 1;
        }
    }

    internal static cInt* IntIteratorValue(std.fm* iterator)
    {
        return cqt(iterator);
    }

    internal static std.fm* IntIteratorIncrement(std.fm* iterator)
    {
        // Steps the mutable iterator through the const iterator's increment by a pointer cast,
        // then returns the same iterator.
        IntConstIteratorIncrement((std.fk*)iterator);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IntConstIteratorNotEqual(std.fk* iterator, std.fk* right)
    {
        return !IntConstIteratorEquals(iterator, right);
    }

    internal static uint IntVectorCapacity(std.fl* vector)
    {
        // Counts every 8-byte slot from first to end, including unconstructed spare slots past
        // last.
        return (uint)((*(byte**)((byte*)vector + 8) - *(byte**)vector) >> 3);
    }

    internal static std.fk* IntVectorBegin(std.fl* vector, std.fk* iterator)
    {
        IntConstIteratorConstruct(iterator, *(cInt**)vector, (std._Container_base0*)vector);
        return iterator;
    }

    internal static std.fk* IntVectorEnd(std.fl* vector, std.fk* iterator)
    {
        IntConstIteratorConstruct(iterator, *(cInt**)((byte*)vector + 4), (std._Container_base0*)vector);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IntVectorBuy(std.fl* vector, uint capacity)
    {
        // Resets all three pointers before allocating, so the caller must already have released
        // any earlier block; a zero capacity returns false with the vector left empty.
        cInt** first = (cInt**)vector;
        cInt** last = (cInt**)((byte*)vector + 4);
        cInt** end = (cInt**)((byte*)vector + 8);

        *first = null;
        *last = null;
        *end = null;

        if (capacity == 0u)
        {
            return false;
        }

        // Counts above IntVectorMaxSize go to IntVectorTooLong instead of allocating.
        if (IntVectorMaxSize(vector) < capacity)
        {
            IntVectorTooLong(vector);
        }
        else
        {
            *first = IntAllocatorAllocate((std.fn*)((byte*)vector + 12), capacity);
            *last = *first;
            *end = (cInt*)((byte*)*first + capacity * 8u);
        }

        // On allocation, end is placed capacity * 8 bytes past first, so a capacity of 3 gives
        // first plus 24; any nonzero capacity returns true.
        return true;
    }

    internal static void IntVectorDestroy(std.fl* vector, cInt* first, cInt* last)
    {
        DestroyInts(first, last, (std.fn*)((byte*)vector + 12));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IntVectorInside(std.fl* vector, cInt* pointer)
    {
        // Membership uses the half-open range from first up to last, so spare capacity past last
        // counts as outside.
        return pointer < *(cInt**)((byte*)vector + 4) && *(cInt**)vector <= pointer;
    }
}
