using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Press-and-hold streams of a button, from its pointer-down and pointer-up events.
/// </summary>
public static class ButtonHoldExt
{
    /// <summary>
    /// Down when pressed, Held on every frame while pressed, Up when released.
    /// </summary>
    public static IObservable<ButtonHoldEvent> OnButtonHeldEventsAsObservable(this Button button)
    {
        var downs = button.OnPointerDownAsObservable();
        var ups = button.OnPointerUpAsObservable();
        return Observable.Merge(
            downs.Select(_ => new ButtonHoldEvent(ButtonHoldType.Down)),
            downs.Select(_ => Observable.EveryUpdate().TakeUntil(ups)).Switch().Select(_ => new ButtonHoldEvent(ButtonHoldType.Held)),
            ups.Select(_ => new ButtonHoldEvent(ButtonHoldType.Up)));
    }

    /// <summary>
    /// Publishes while the button is held: rate gives the number of repeats per second at each
    /// second held. A short tap (released before the first repeat is due) publishes nothing.
    /// </summary>
    public static IObservable<Unit> OnButtonHeldAsObservable(this Button button, AnimationCurve rate)
    {
        var ups = button.OnPointerUpAsObservable();
        return button.OnPointerDownAsObservable()
            .Select(_ => repeats(rate).TakeUntil(ups))
            .Switch();
    }

    static IObservable<Unit> repeats(AnimationCurve rate)
    {
        return Observable.Defer(() =>
        {
            float pressed = Time.time;
            float next = pressed + 1f / rate.Evaluate(0f);
            return Observable.EveryUpdate()
                .Where(_ => Time.time >= next)
                .Do(_ => next = Time.time + 1f / rate.Evaluate(Time.time - pressed))
                .Select(_ => Unit.Default);
        });
    }
}

public enum ButtonHoldType
{
    Down,
    Held,
    Up
}

public class ButtonHoldEvent
{
    public ButtonHoldType Type;

    public ButtonHoldEvent(ButtonHoldType type)
    {
        Type = type;
    }
}
