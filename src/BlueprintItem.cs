/*
 * One picker slot whose Prefab string sets the object name, label, new and locked indicators, and
 * an asynchronously loaded sprite. The sprite is fitted inside the item's rect without upscaling.
 * The picker comes from the field, or else from the nearest ancestor that has one.
 */
using System;
using LinqTools;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class BlueprintItem : MonoBehaviour {
  public readonly StringReactiveProperty Prefab = new StringReactiveProperty();
  public GameObject m_editor;
  public Image m_image;
  public Text m_text;
  public Image m_newIndicator;
  public Image m_lockedIndicator;

  public BlueprintPicker m_picker;
  public BlueprintPicker Picker {
    get { return m_picker != null ? m_picker : transform.GetAncestors()
      .Select(x => x.GetComponent<BlueprintPicker>())
      .FirstOrDefault(x => x != null); }
  }

  private IReadOnlyReactiveProperty<Sprite> _sprite;
  public IReadOnlyReactiveProperty<Sprite> Sprite {
    get {
      // Each new prefab first emits null to blank the image while loading. Switch drops any
      // earlier load still pending. A null prefab yields only null.
      return _sprite ?? (_sprite = Prefab.DistinctUntilChanged()
        .Select(x =>
        {
          var imgNullObs = Observable.Return<Sprite>(null);
          if (x == null) return imgNullObs;
          return Observable.Concat(imgNullObs, BlueprintSpriteDatabase.GetAsync(x));
        })
        .Switch()
        .ToReadOnlyReactiveProperty());
    }
  }

  private void Start() {
    StartReactive();
    // Copying the material keeps the time offset from affecting other images that share it.
    m_image.material = new Material(m_image.material);
    // For example, ID 1234 gives 34 × 0.17333 ≈ 5.89. Negative IDs keep their sign, so offsets
    // span about −17.2 to 17.2.
    m_image.material.SetFloat("_TimeOffset", GetInstanceID() % 100 * 0.17333f);
    m_text.enabled = m_editor != null && m_editor.activeSelf;
  }

  protected virtual void StartReactive() {
    Prefab
      .Subscribe(prefab => {
        name = prefab;
        m_text.text = prefab;

        // The "new" badge appears only when no mission is running.
        m_newIndicator.gameObject.SetActive(
          Picker.IsNew(prefab) && GameStateManager.instance.currentMission == null);

        var locked = Picker.IsLocked(prefab);
        m_lockedIndicator.enabled = locked;
        m_image.color = new Color(1f, 1f, 1f, locked ? 0.5f : 1f);
      }).AddTo(this);

    // A locked item's click only plays the locked sound here.
    GetComponent<Button>().OnClickAsObservable()
      .Subscribe(x => {
        if (Picker.IsLocked(Prefab.Value)) {
          SoundManager.instance.playSound(SoundEvent.GENERIC_LOCKED);
        }
      });

    // Seeding each dimension stream with Return makes CombineLatest fire immediately, then again
    // on every resize of the item or image.
    Sprite.CombineLatest(
      Observable.CombineLatest(new[] {
        Observable.Return(Unit.Default)
          .Merge(this.OnRectTransformDimensionsChangeAsObservable())
          .Select(x => transform as RectTransform),
        Observable.Return(Unit.Default)
          .Merge(m_image.OnRectTransformDimensionsChangeAsObservable())
          .Select(x => m_image.rectTransform),
      }),
      (sprite, transforms) => new {
        sprite,
        itemRt = transforms[0],
        imageRt = transforms[1],
      })
      .Subscribe(x => {
        m_image.sprite = x.sprite;
        if (x.sprite != null) {
          // Item 100×80 with sprite 200×100 gives min(1, 0.5, 0.8) = 0.5, so the image becomes
          // 100×50. The 1 bound prevents enlarging.
          var scale = Mathf.Min(
            1, x.itemRt.rect.width / x.sprite.rect.width, x.itemRt.rect.height / x.sprite.rect.height);
          x.imageRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x.sprite.rect.width * scale);
          x.imageRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, x.sprite.rect.height * scale);
        }
        else {
          // No sprite collapses the image to zero size.
          x.imageRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
          x.imageRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
        }
      }).AddTo(this);
  }
}
