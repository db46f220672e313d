// Stands for the native types of the other vendor's SiLA service provider framework
// (ch.infoteamsoftware.sila.serviceprovider) that Module1 names. Plain declarations without members,
// reached only through pointers and byte offsets; compiled into Module1.csproj.
namespace ch.infoteamsoftware.sila.serviceprovider
{
    internal struct bi { }
    internal struct cCommand { }
    internal struct cConfiguration { }
    internal struct cMandatoryCommand { }
    internal struct cParameter { }
    internal struct cRange { }
    internal struct iEventSender { }
    internal struct fc { }
    internal struct dd { }
    internal struct cBase { }
    internal struct cInt { }
    internal struct cString { }
    internal struct cArrayOfInt { }
    internal struct cArrayOfString { }
}
