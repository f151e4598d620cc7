namespace BusinessLogic.Features;

/// <summary>
/// Placeholder so IFeatureService compiles on the spending branch; issue 5 writes the real Feature.
/// On merge, issue 5's file replaces this one.
/// </summary>
public enum Feature
{
}
