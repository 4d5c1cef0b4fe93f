// Stand-in for SkinSharp's SkinH_Net, a Windows skin library that can't be had here.
// Login only declares a field of this type, so the stand-in is the bare type.
namespace SkinSharp
{
    public class SkinH_Net
    {
    }
}
