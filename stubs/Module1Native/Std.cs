// Stands for the native C++ standard library types (std::string, std::vector, their allocators,
// iterators and stream buffers, std::exception) that the decompiled Module1 reaches only through
// pointers and byte offsets. Plain declarations without members; compiled into Module1.csproj.
namespace std
{
    internal struct _Bool_struct { }
    internal struct _Container_base0 { }
    internal struct _Iterator_base0 { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct exception { }
    internal struct runtime_error { }
    internal struct am { }
    internal struct ao { }
    internal struct ar { }
    internal struct au { }
    internal struct ay { }
    internal struct az { }
    internal struct be { }
    internal struct bf { }
    internal struct bg { }
    internal struct bj { }
    internal struct bk { }
    internal struct bl { }
    internal struct bm { }
    internal struct bo { }
    internal struct bp { }
    internal struct bq { }
    internal struct bu { }
    internal struct eh { }
    internal struct ff { }
    internal struct fg { }
    internal struct fh { }
    internal struct fi { }
    internal struct fj { }
    internal struct fk { }
    internal struct fl { }
    internal struct fm { }
    internal struct fn { }
}
