using UnityEngine;

public class MyMonoBeh : MonoBehaviour
{
    public MyMonoBeh()
    {}

    /// <summary>
    /// Destroys every component on this object but its Transform when it is itself destroyed.
    /// </summary>
    void OnDestroy()
    {
        Component[] components = GetComponents<Component>();
        foreach (Component component in components)
        {
            if (component != null && !(component is Transform))
                Destroy(component);
        }
    }
}
