/*
 * Concrete, serializable ReactiveProperty of ModelSegmentType with empty and initial-value
 * constructors.
 */
using System;
using UniRx;

[Serializable]
public class ModelSegmentTypeReactiveProperty : ReactiveProperty<ModelSegmentType>
{
    public ModelSegmentTypeReactiveProperty() {}

    public ModelSegmentTypeReactiveProperty(ModelSegmentType initialValue) : base(initialValue) {}
}
