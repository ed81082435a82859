// Stand-in for the Unity engine: UnityEngine.UI components as fields that hold what the game sets; clicks, toggles and edits fire their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public struct UIVertex { public Vector3 position, normal; public Color32 color; public Vector2 uv0, uv1; public Vector4 tangent; public static UIVertex simpleVert => new UIVertex { color = Color.white }; }
}

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        public VertexHelper() { }
        /// <summary>
        /// The mesh argument is ignored here, and FillMesh below writes nothing, while Unity reads
        /// and fills the mesh.
        /// </summary>
        public VertexHelper(Mesh m) { }
        public int currentVertCount => verts.Count;
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(verts); }
        public void AddUIVertexTriangleStream(List<UIVertex> stream) => verts.AddRange(stream);
        public void Clear() => verts.Clear();
        public void FillMesh(Mesh m) { }
        public void Dispose() { }
    }
    public interface IMeshModifier { void ModifyMesh(Mesh mesh); void ModifyMesh(VertexHelper vh); }

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public virtual Texture mainTexture => null;
        public virtual Material materialForRendering => material;
        public virtual Material defaultMaterial => null;
        /// <summary>
        /// The alpha or color is set at once and the duration is ignored; Unity fades over the
        /// given time.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
        public void CrossFadeColor(Color c, float duration, bool ignoreTimeScale, bool useAlpha) => canvasRenderer.SetColor(c);
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => true;
    }
    public abstract class MaskableGraphic : Graphic { public bool maskable = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }
        public Sprite sprite, overrideSprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount = 1;
        public bool fillClockwise = true, preserveAspect, fillCenter = true;
        public int fillOrigin;
        public float alphaHitTestMinimumThreshold;
        public override Texture mainTexture => (overrideSprite ?? sprite)?.texture;
        public override void SetNativeSize() { var s = overrideSprite ?? sprite; if (s) rectTransform.sizeDelta = s.rect.size; }
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
    }
    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14, resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public float lineSpacing = 1;
        public bool supportRichText = true, resizeTextForBestFit, alignByGeometry;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        /// <summary>A rough measure: characters times font size (no font is read).</summary>
        public float preferredWidth => (text ?? "").Split('\n').Max(l => l.Length) * fontSize;
        public float preferredHeight => (text ?? "").Split('\n').Length * fontSize * lineSpacing;
        public override Texture mainTexture => null;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1, fadeDuration = 0.1f };
    }
    [Serializable] public struct SpriteState { public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite; }
    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public SpriteState spriteState;
        public Navigation navigation = Navigation.defaultNavigation;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public Animator animator => GetComponent<Animator>();
        /// <summary>interactable, and no parent CanvasGroup forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.gameObject.comps.OfType<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
        public virtual void Select() { if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData == null || eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group?.UnregisterToggle(this); m_Group = value; if (value != null) { value.RegisterToggle(this); if (m_IsOn) value.NotifyToggleOn(this); } }
        }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool v) => Set(v, false);
        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            if (m_Group != null && !value && !m_Group.allowSwitchOff && m_Group.ActiveToggles().All(t => t == this) && m_Group.IsActive()) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.NotifyToggleOn(this, notify);
            if (graphic != null) graphic.canvasRenderer.SetAlpha(value ? 1 : 0);
            if (notify) onValueChanged.Invoke(value);
        }
        protected override void OnEnable() { if (m_Group != null) m_Group.RegisterToggle(this); }
        protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnSubmit(BaseEventData eventData) => OnPointerClick(null);
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        readonly List<Toggle> toggles = new List<Toggle>();
        public void RegisterToggle(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        public void UnregisterToggle(Toggle t) => toggles.Remove(t);
        public void NotifyToggleOn(Toggle t) => NotifyToggleOn(t, true);
        public void NotifyToggleOn(Toggle t, bool sendCallback)
        {
            foreach (var o in toggles.ToArray()) if (o != t && o.isOn) { if (sendCallback) o.isOn = false; else o.SetIsOnWithoutNotify(false); }
        }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            var keep = allowSwitchOff; allowSwitchOff = true;
            foreach (var t in toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            allowSwitchOff = keep;
        }
    }

    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [SerializeField] string m_Text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public OnValidateInput onValidateInput;
        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public ContentType contentType;
        public InputType inputType;
        public LineType lineType;
        public CharacterValidation characterValidation;
        public TouchScreenKeyboardType keyboardType;
        public bool readOnly, shouldHideMobileInput;
        public int caretPosition, selectionAnchorPosition, selectionFocusPosition;
        public bool isFocused { get; private set; }
        public string text
        {
            get => m_Text;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == m_Text) return;
                m_Text = v;
                if (textComponent != null) textComponent.text = contentType == ContentType.Password || inputType == InputType.Password ? new string('*', v.Length) : v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Focus begins at once here; Unity activates the field on its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { if (isFocused) { isFocused = false; onEndEdit.Invoke(m_Text); } }
        public void ForceLabelUpdate() { }
        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) => DeactivateInputField();
    }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public RectTransform fillRect, handleRect;
        public Direction direction;
        public float minValue, maxValue = 1;
        public bool wholeNumbers;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => m_Value;
            set { var v = Mathf.Clamp(value, minValue, maxValue); if (wholeNumbers) v = Mathf.Round(v); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
        public float normalizedValue { get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        /// <summary>
        /// Unlike Unity, which also rounds to whole numbers on this path, this only clamps.
        /// </summary>
        public void SetValueWithoutNotify(float v) => m_Value = Mathf.Clamp(v, minValue, maxValue);
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        public RectTransform handleRect;
        public Direction direction;
        public float size = 0.2f;
        public int numberOfSteps;
        [SerializeField] float m_Value;
        public ScrollEvent onValueChanged = new ScrollEvent();
        /// <summary>
        /// numberOfSteps is not applied; Unity snaps the value to the steps.
        /// </summary>
        public float value { get => m_Value; set { var v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f, decelerationRate = 0.135f, scrollSensitivity = 1;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public ScrollbarVisibility horizontalScrollbarVisibility, verticalScrollbarVisibility;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        Vector2 pos = new Vector2(0, 1);
        /// <summary>
        /// Only the stored pair changes and onValueChanged fires; the content is not moved, unlike
        /// Unity.
        /// </summary>
        public Vector2 normalizedPosition { get => pos; set { if (value == pos) return; pos = value; onValueChanged.Invoke(pos); } }
        public float horizontalNormalizedPosition { get => pos.x; set => normalizedPosition = new Vector2(value, pos.y); }
        public float verticalNormalizedPosition { get => pos.y; set => normalizedPosition = new Vector2(pos.x, value); }
        public void StopMovement() => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData d) { }
        public virtual void OnDrag(PointerEventData d) { }
        public virtual void OnEndDrag(PointerEventData d) { }
        public virtual void OnScroll(PointerEventData d) { }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text; public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public RectTransform template;
        public Text captionText, itemText;
        public Image captionImage, itemImage;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;
        public int value
        {
            get => m_Value;
            set { var v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); if (v == m_Value) return; m_Value = v; RefreshShownValue(); onValueChanged.Invoke(v); }
        }
        /// <summary>
        /// The value is not clamped to the option count here, unlike Unity.
        /// </summary>
        public void SetValueWithoutNotify(int v) { m_Value = v; RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = m_Value < options.Count ? options[m_Value].text ?? "" : ""; }
        public void AddOptions(List<OptionData> o) { options.AddRange(o); RefreshShownValue(); }
        public void AddOptions(List<string> o) { options.AddRange(o.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> o) { options.AddRange(o.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// Show and Hide do nothing here; Unity opens and closes the option list.
        /// </summary>
        public void Show() { }
        public void Hide() { }
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }

    /// <summary>
    /// The scale settings are only held; no canvas is scaled.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight, scaleFactor = 1, referencePixelsPerUnit = 100;
    }
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics = true;
        public BlockingObjects blockingObjects;
        /// <summary>
        /// The result list is always left empty, so no graphic is ever hit, unlike Unity.
        /// </summary>
        public void Raycast(PointerEventData d, List<RaycastResult> r) => r.Clear();
    }

    public interface ILayoutElement { }
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
        public int layoutPriority = 1;
    }
    /// <summary>
    /// Layout groups and the fitters below only hold settings; no child is sized or placed as in
    /// Unity.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth, childControlHeight, childScaleWidth, childScaleHeight;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public Corner startCorner; public Axis startAxis; public Constraint constraint; public int constraintCount = 2;
    }
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode; public float aspectRatio = 1;
    }
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both calls do nothing here; Unity rebuilds the layout.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
    public static class LayoutUtility
    {
        /// <summary>
        /// Only a Text component or sizeDelta is read; Unity asks every layout element on the
        /// object.
        /// </summary>
        public static float GetPreferredWidth(RectTransform r) => r.GetComponent<Text>()?.preferredWidth ?? r.sizeDelta.x;
        public static float GetPreferredHeight(RectTransform r) => r.GetComponent<Text>()?.preferredHeight ?? r.sizeDelta.y;
    }
    /// <summary>
    /// Neither mask clips anything here, unlike Unity.
    /// </summary>
    public class Mask : UIBehaviour { public bool showMaskGraphic = true; public RectTransform rectTransform => (RectTransform)transform; }
    public class RectMask2D : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();
        public virtual void ModifyMesh(Mesh mesh) { }
        public virtual void ModifyMesh(VertexHelper vh) { }
    }
    /// <summary>
    /// ModifyMesh is inherited empty, so Shadow and Outline leave the mesh unchanged, unlike Unity,
    /// which adds offset copies of the vertices.
    /// </summary>
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new Vector2(1, -1);
        public bool useGraphicAlpha = true;
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i]; verts.Add(v);
                v.position += new Vector3(x, y); v.color = color; verts[i] = v;
            }
        }
    }
    public class Outline : Shadow { }
    public class PositionAsUV1 : BaseMeshEffect { }
}
