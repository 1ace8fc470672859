/*
 * Declares objects whose time can be set and duration read, and traces that load and unload from a
 * source.
 */
using Model;

public interface ITimeObject {
    float time { set; }
    float duration { get; }
}

public interface ITrace : ITimeObject {
    void Load();
    void Unload();
  
    bool isLoading { get; }
    bool isLoaded { get; }
    string src { get; }
}
