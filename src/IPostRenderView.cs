/// <summary>
/// Declares a single parameterless OnPostRender callback for views to implement.
/// </summary>
public interface IPostRenderView
{
    void OnPostRender();
}
