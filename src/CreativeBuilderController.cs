/*
 * Ties the builder UI to reactive state: on start it sets scene gravity, hides the builder UI when
 * coming from mission briefing, then wires two subscriptions disposed with this component. One
 * folds paint mode, picker visibility, ship presence and tutorial completion into tweener amounts;
 * the other turns bursts of ship or picker changes into a saved specification for the stats panel.
 */
using System;
using UniRx;
using UnityEngine;

public class CreativeBuilderController : MonoBehaviour
{
    public const float GRAVITY_STRENGTH = 73.575f;

    public GameObject creativeBuilderUI;
    public PaintingModeController colorController;
    public BlueprintPicker blueprintPicker;
    public ModelSegment ship;

    public BuilderTutorial tutorialController;
    public LowPassRectTweener backTweener;
    public LowPassRectTweener acceptTweener;
    public LowPassRectTweener statsTweener;

    public ModelStatsController statsController;
    public bool statsUpdatedWithBlueprints = true;

    void Start() {
        // Overwrites the global gravity used by every physics body in the scene.
        Physics.gravity = Vector3.down * GRAVITY_STRENGTH;
        creativeBuilderUI.SetActive (GameStateManager.instance.getPreviousScene () != Scene.MISSIONSBRIEFING);
        StartReactive ();
    }
        
    protected virtual void StartReactive(){
        // Item1 is true only when paint mode and picker are both off; the leading Return lets
        // hasShip emit before any ship change, since CombineLatest waits for every source.
        // Example: tutorial done, ship present, nothing open gives 0 for every amount.
        this.colorController.PaintMode.CombineLatest(
                this.blueprintPicker.Visible,
                (color, blueprint) => !color && !blueprint
            )
            .CombineLatest(
                Observable.Merge(Observable.Return(Unit.Default), ship.OnChanged)
                    .Select(x => ship.Model.Value != null),
                (show, hasShip) => Tuple.Create(show, hasShip)
            )
            .CombineLatest(
                this.tutorialController.TutorialComplete,
                (l, r) => new{
                    showAtAll = l.Item1 ? 0f : 1f,
                    showBack = r && l.Item2 ? 0f : 1f,
                    showAccept = l.Item2 ? 0f : 1f,
                    showStats = !r || l.Item2 ? 0f : 1f
                })
            .Subscribe(x=> {
                // The sums can reach 2, so clamping keeps each amount in 0 to 1.
                backTweener.globalAmount = Mathf.Clamp01 (x.showAtAll + x.showBack);
                acceptTweener.globalAmount = Mathf.Clamp01 (x.showAtAll + x.showAccept);
                // Stats get 0 with paint mode off during the tutorial, whose stages reveal the bars,
                // and after it with a model present; paint mode is read at the moment the combined
                // stream emits.
                statsTweener.globalAmount = Mathf.Clamp01 (x.showStats + (colorController.PaintMode.Value? 1f : 0f));
            }).AddTo (this);

        // Throttle passes a value only after 0.1 s without new changes; with no model the stats
        // receive null.
        Observable.Merge(
                this.ship.OnChanged.AsUnitObservable(),
                this.blueprintPicker.Visible.AsUnitObservable()
            )
            .Throttle(TimeSpan.FromSeconds(0.1f))
            .Select(x => ship.Model.Value != null ? ship.SaveSpecification(!statsUpdatedWithBlueprints) : null)
            .Subscribe(x => {
                statsController.ModelSpecification.Value = x;
            }).AddTo(this);
    }

}
