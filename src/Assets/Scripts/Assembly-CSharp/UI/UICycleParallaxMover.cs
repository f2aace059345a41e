using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class for moving UI elements (RectTransform) in a certain direction
/// </summary>
public class UICycleParallaxMover : MonoBehaviour
{
    /// <summary>
    /// Represents the configuration for RectTransform movement
    /// </summary>
    [System.Serializable]
    public class MoveConfig
    {
        public enum EMoveType
        {
            Vertical,
            Horizontal,
            Scale,
            Rotation,
            Alpha
        }

        /// <summary>
        /// Direction of movement
        /// </summary>
        public EMoveType moveType;

        /// <summary>
        /// Offset of timePeriod [-1; 1]. E.g. if period = 2 and periodOffset = 0.5, initial position is between 0 and 1. If periodOffset > 0 first movement direction is 1, otherwise -1
        /// </summary>
        [Range(-1, 1)]
        public float periodOffset;

        /// <summary>
        /// Time period for moving in one direction
        /// </summary>
        public float timePeriod = 1.0f;

        /// <summary>
        /// Amount of movement (should be negative to move in negative directions)
        /// </summary>
        public float amount;

        /// <summary>
        /// Loop animation
        /// </summary>
        public bool loop = true;

        /// <summary>
        /// Ease type of animation
        /// </summary>
        public LeanTweenType easeType = LeanTweenType.linear;

        /// <summary>
        /// Delay between moving between 2 directions
        /// </summary>
        public float delayBetweenMoves = 0.0f;

        #region Runtime Data

        /// <summary>
        /// If true, object is moving to opposite direction. If amount > 0, it means object is moving up or right, otherwise down or left
        /// </summary>
        private bool isMovingUp;

        /// <summary>
        /// UI element to move
        /// </summary>
        private RectTransform rectTransform;

        /// <summary>
        /// Image to fade
        /// </summary>
        private Image image;

        /// <summary>
        /// Initial tween value before applying move behaviour
        /// </summary>
        private float startValue;

        /// <summary>
        /// Currently running tween
        /// </summary>
        private LTDescr currentTween;

        /// <summary>
        /// Original rotation of element
        /// </summary>
        private Vector3 eulerAngles;

        /// <summary>
        /// Original color of element
        /// </summary>
        private Color startColor;

        #endregion

        /// <summary>
        /// Activates movement
        /// </summary>
        /// <param name="rectTransform">UI element to move</param>
        /// <param name="image">Image to fade</param>
        public void Activate(RectTransform rectTransform, Image image)
        {
            this.image = image;
            this.rectTransform = rectTransform;

            this.eulerAngles = rectTransform.eulerAngles;
            this.startValue = ConfigValue;
            if (image != null)
            {
                this.startColor = image.color;
            }

            isMovingUp = periodOffset >= 0;
            if (isMovingUp)
            {
                this.currentTween = LeanTween.value(this.rectTransform.gameObject, this.startValue, this.startValue + amount, timePeriod / 2.0f).setOnUpdate(OnUpdate).setOnComplete(OnComplete).setEase(easeType).setPassed(Mathf.Abs(periodOffset) * (timePeriod / 2.0f));
            }
            else
            {
                this.currentTween = LeanTween.value(this.rectTransform.gameObject, this.startValue + amount, this.startValue, timePeriod / 2.0f).setOnUpdate(OnUpdate).setOnComplete(OnComplete).setEase(easeType).setPassed(Mathf.Abs(periodOffset) * (timePeriod / 2.0f));
            }
        }

        /// <summary>
        /// Updates the value of observed element
        /// </summary>
        /// <param name="newValue">value to apply</param>
        private void OnUpdate(float newValue)
        {
            ConfigValue = newValue;
        }

        /// <summary>
        /// Sets next animation
        /// </summary>
        private void OnComplete()
        {
            if (!loop)
            {
                return;
            }

            isMovingUp = !isMovingUp;
            if (isMovingUp)
            {
                this.currentTween = LeanTween.value(this.rectTransform.gameObject, this.startValue, this.startValue + amount, timePeriod / 2.0f).setOnUpdate(OnUpdate).setOnComplete(OnComplete).setEase(easeType).setDelay(delayBetweenMoves);
            }
            else
            {
                this.currentTween = LeanTween.value(this.rectTransform.gameObject, this.startValue + amount, this.startValue, timePeriod / 2.0f).setOnUpdate(OnUpdate).setOnComplete(OnComplete).setEase(easeType);
            }
        }

        private float ConfigValue
        {
            get
            {
                if (moveType == EMoveType.Horizontal)
                {
                    return rectTransform.anchoredPosition.x;
                }
                else if (moveType == EMoveType.Vertical)
                {
                    return rectTransform.anchoredPosition.y;
                }
                else if (moveType == EMoveType.Scale)
                {
                    return rectTransform.localScale.x;
                }
                else if (moveType == EMoveType.Alpha)
                {
                    return image.color.a;
                }

                return this.rectTransform.rotation.eulerAngles.z;
            }

            set
            {
                if (moveType == EMoveType.Horizontal)
                {
                    rectTransform.anchoredPosition = new Vector2(value, rectTransform.anchoredPosition.y);
                }
                else if (moveType == EMoveType.Vertical)
                {
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, value);
                }
                else if (moveType == EMoveType.Scale)
                {
                    rectTransform.localScale = new Vector2(value, value);
                }
                else if (moveType == EMoveType.Alpha)
                {
                    image.color = new Color(startColor.r, startColor.g, startColor.b, value);
                }
                else
                {
                    rectTransform.eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, value);
                }
            }
        }

        public void OnEnable()
        {
            currentTween.resume();
        }

        public void OnDisable()
        {
            currentTween.pause();
        }
    }

    [Header("Config")]
    [SerializeField]
    private MoveConfig[] moveConfigs;

    /// <summary>
    /// Entry point for script. Starts animation
    /// </summary>
    private void Awake()
    {
        foreach (var config in moveConfigs)
        {
            config.Activate(GetComponent<RectTransform>(), GetComponent<Image>());
        }
    }

    /// <summary>
    /// Resumes animation
    /// </summary>
    private void OnEnable()
    {
        foreach (var config in moveConfigs)
        {
            config.OnEnable();
        }
    }

    private void OnDisable()
    {
        foreach (var config in moveConfigs)
        {
            config.OnDisable();
        }
    }
}
