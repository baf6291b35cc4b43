// Stand-in for the MinMaxSlider package: src only imports the namespace (damageUI.cs) and uses nothing from it.
namespace MinMaxSlider
{
    public static class MinMaxSliderNamespace { }
}
