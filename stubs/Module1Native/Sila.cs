// Stands for the native types of the other vendor's SiLA service provider framework, which Module1's
// Module1 names under two namespaces: ch.infoteamsoftware.sila.serviceprovider (Module1.cs) and
// ch.lorderen.sila.serviceprovider (Module1.2.cs). Plain declarations without members, reached only
// through pointers and byte offsets; compiled into Module1.csproj.
namespace ch.infoteamsoftware.sila.serviceprovider
{
    internal struct bi { }
    internal struct cCommand { }
    internal struct cConfiguration { }
    internal struct cMandatoryCommand { }
    internal struct cParameter { }
    internal struct cRange { }
    internal struct iEventSender { }
}

namespace ch.lorderen.sila.serviceprovider
{
    internal struct bi { }
    internal struct fc { }
    internal struct dd { }
    internal struct cBase { }
    internal struct cInt { }
    internal struct cString { }
    internal struct cParameter { }
    internal struct cArrayOfInt { }
    internal struct cArrayOfString { }
}
