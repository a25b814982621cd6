// The phone platform stand-in lets its shell, the third-party stand-ins and the tests reach the
// hooks that the phone itself (input, choosers, lifetime) would drive.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PhoneShell")]
[assembly: InternalsVisibleTo("ThirdParty")]
[assembly: InternalsVisibleTo("Pritavo.Tests")]
