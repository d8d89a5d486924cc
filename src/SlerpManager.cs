using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Flies icons taken from Pool to this object: each flight activates a pooled icon at the start
/// point, moves it over FlightTime seconds to this object's position and deactivates it there,
/// which hands it back to the pool.
/// </summary>
public class SlerpManager : MonoBehaviour
{
    [Inject]
    private GameService game;

    [SerializeField]
    private PoolManager pool;
    public float FlightTime = 0.5f;

    public PoolManager Pool
    {
        set { pool = value; }
    }

    /// <summary>
    /// From a point in the HUD's (UI camera's) space.
    /// </summary>
    public void SlerpFromHud(Vector3 hudPosition)
    {
        fly(hudPosition, transform.position);
    }

    /// <summary>
    /// From a point of the farm, as seen through the main camera, to this HUD object.
    /// </summary>
    public void SlerpFromWorld(Vector3 worldPosition)
    {
        Vector3 from = game.UICamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(worldPosition));
        from.z = transform.position.z;
        fly(from, transform.position);
    }

    /// <summary>
    /// From a point of the farm to this object of the farm.
    /// </summary>
    public void SlerpFromWorldToWorld(Vector3 worldPosition)
    {
        fly(worldPosition, transform.position);
    }

    private void fly(Vector3 from, Vector3 to)
    {
        GameObject icon = pool.GetPooledObject();
        if (icon == null)
        {
            return;
        }
        icon.transform.position = from;
        icon.SetActive(true);
        float start = Time.time;
        Observable.EveryUpdate()
            .Select(_ => Mathf.Clamp01((Time.time - start) / FlightTime))
            .TakeWhile(part => part < 1f)
            .Subscribe(
                part => icon.transform.position = Vector3.Slerp(from, to, part),
                () => icon.SetActive(false))
            .AddTo(this);
    }
}
