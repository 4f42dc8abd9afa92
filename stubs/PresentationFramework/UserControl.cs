// Stand-in, for .NET 10 on this machine only, for the name of WPF's PresentationFramework assembly.
// .NET 10 has no WPF here. A renderer implements IOutputRenderer, whose DoOutputDisplay returns a WPF UserControl,
// and the runtime must find that type by name to load the renderer at all. This assembly only lets that name
// be found: it holds no WPF behaviour, and WPF code that runs here still fails as it should.
namespace System.Windows.Controls
{
    public class UserControl
    {
    }
}
