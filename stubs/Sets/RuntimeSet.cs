// Stand-in for RoboRyanTron.Unite2017.Sets: src only imports the namespace (PinBall.cs) and uses nothing from it.
namespace RoboRyanTron.Unite2017.Sets
{
    public static class RuntimeSetsNamespace { }
}
