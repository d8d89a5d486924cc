/*
 * Destroys the parent or this object on the next frame; the pending destroy is dropped if this
 * object is destroyed first.
 */
using UnityEngine;
using UniRx;

public class DeleteGameObject : MonoBehaviour
{
  public void DeleteObject ()
  {
    Observable.NextFrame().Subscribe(_ => Destroy(transform.parent.gameObject)).AddTo(this);
  }

  public void DeleteThisObject ()
  {
    Observable.NextFrame().Subscribe(_ => Destroy(gameObject)).AddTo(this);
  }
}
