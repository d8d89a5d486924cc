/*
 * Fills a plot's progress slider from PlotProgress. Once the ingredient ready time drops under
 * sliderSlideMinTime while the plot has a farmer, it switches to a scrolling fast-fill look.
 */
using System;
using UnityEngine;
using Zenject;
using UniRx;
using UnityEngine.UI;

public class SliderUpdater : MonoBehaviour
{
    public float sliderSlideMinTime = 0.5f;

    Vector2 m_offSet = new Vector2(0, 0);
    public PlotManager manager;
    public Slider m_slider;

    public GameObject slowFill;
    public GameObject fastFill;
    public GameObject backGround;
    Renderer rend;



    void Start()
    {
        rend = fastFill.GetComponent<Renderer>();

        // Fires at most once, and only when both latest values hold: for example, a ready time of
        // 0.3 against 0.5 with a farmer present switches the bar.
        var fast = manager.IngredientReadyTime
            .Select(time => time < sliderSlideMinTime)
            .CombineLatest(manager.State.Farmer, (faster, hasFarmer) => faster && hasFarmer)
            .Where(useFastProgressBar => useFastProgressBar)
            .Take(1);

        fast
            .Subscribe(_ => {
                slowFill.SetActive(false);
                backGround.SetActive(false);
                m_offSet = new Vector2(0, 0);
                fastFill.SetActive(true);
            })
            .AddTo(this);

        // After the switch, every frame sets the texture offset x to Time.time % 1, so the fill
        // scrolls and wraps within 0 to 1.
        fast
            .SelectMany(_ => Observable.EveryUpdate())
            .Select(u => m_offSet.x = Time.time % 1)
            .Subscribe(offset =>
            {
                rend.material.mainTextureOffset = m_offSet;
            })
            .AddTo(this);

        // Progress updates stop when fast fires, and the slider is then pinned to 1 so the bar
        // shows full under the animated fill.
        manager.PlotProgress.TakeUntil(fast)
            .Concat(Observable.Return(1f))
            .Subscribe(progress => {
                m_slider.value = progress;
            })
            .AddTo(this);
    }


}
