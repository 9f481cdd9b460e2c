// Stand-in for the test project only: declares, empty, the phone namespaces that
// src/PictureItems.cs names in its usings and that this machine lacks. No phone type is written here.
namespace Microsoft.Phone.Controls { }
namespace System.Windows.Controls { }
namespace System.Device.Location { }
