// Stands for the remaining native types Module1 names: the plug-in's own native command
// classes (Quasavel.CodeReader.SilaProvider.Plugin, whose code is not part of this fragment), the
// C++/CLI marshalling helper's context (msclr.interop.details) and the BadConversion exception.
// Plain declarations without members; compiled into Module1.csproj.
internal struct BadConversion { }

namespace msclr.interop.details
{
    internal struct dt { }
}

namespace Quasavel.CodeReader.SilaProvider.Plugin
{
    internal struct Initialize { }
    internal struct Delay { }
    internal struct GetParameters { }
    internal struct SetParameters { }
    internal struct ReadCamera { }
    internal struct ReadMultipleCodes { }
    internal struct StoreImage { }
    internal struct ReadCode { }
    internal struct IDR_RunProfile { }
    internal struct IDR_StoreImage { }
}
