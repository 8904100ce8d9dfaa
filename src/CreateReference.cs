/*
 * Instantiates the reference prefab unless a Reference object already exists in the scene.
 */
using UnityEngine;

public class CreateReference: MonoBehaviour
{
  [SerializeField]
  GameObject _referencePrefab;

  void Awake()
  {
    if(GameObject.Find("Reference") == null)
    {
      Object _reference = Instantiate(_referencePrefab);
      _reference.name = _referencePrefab.name;
    }
  }
}
