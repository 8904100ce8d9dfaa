using UnityEngine;

public class MyMonoBeh : MonoBehaviour
{
    public MyMonoBeh()
    {}

    /// <summary>
    /// Destroys every component on this object when it is itself destroyed.
    /// </summary>
    void OnDestroy()
    {
        Component[] components = GetComponents<Component>();
        foreach (Component component in components)
        {
            if (component != null)
                Destroy(component);
        }
    }
}
