using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// Defines the callback used to formatting values in a numeric.
/// </summary>
/// <param name="numeric">The numeric performing the formatting.</param>
/// <param name="value">The value to format.</param>
/// <returns>The formatted string value.</returns>
public delegate string NumericValueFormatter(Numeric numeric, int value);
/// <summary>
/// Defines the callback used to parse strings in a numeric.
/// </summary>
/// <param name="numeric">The numeric performing the parsing.</param>
/// <param name="valueString">The string to parse.</param>
/// <returns>The parsed integer value.</returns>
public delegate int NumericValueParser(Numeric numeric, string valueString);
/// <summary>
/// Defines the callback raised when a numeric's value is set.
/// </summary>
/// <param name="numeric">The numeric whose value was set.</param>
/// <param name="value">The new value.</param>
/// <param name="oldValue">The value before.</param>
public delegate void NumericValueChangedHandler(Numeric numeric, int value, int oldValue);

/// <summary>
/// Represents an integer-driven display that can increment or decrement its value.
/// </summary>
public class Numeric : MonoBehaviour
{
    #region Public Fields
    /// <summary>
    /// The minimum value.
    /// </summary>
    public int MinValue;
    /// <summary>
    /// The maximum value.
    /// </summary>
    public int MaxValue = 9;
    /// <summary>
    /// The amount to increment or decrement.
    /// </summary>
    public int Step = 1;
    /// <summary>
    /// A value indicating whether to allow value wrapping.
    /// </summary>
    public bool AllowWrap;
    /// <summary>
    /// The value formatter to use.
    /// </summary>
    public NumericValueFormatter ValueFormatter = delegate (Numeric n, int v) { return v.ToString(); };
    /// <summary>
    /// The value parser to use.
    /// </summary>
    public NumericValueParser ValueParser = delegate (Numeric n, string t) { return int.Parse(t, CultureInfo.InvariantCulture); };
    /// <summary>
    /// The text recipient of the value.
    /// </summary>
    public Text ValueText;
    #endregion

    /// <summary>
    /// The value of the scroll at the previous frame.
    /// </summary>
    private float _prevScroll;

    #region Events
    /// <summary>
    /// Fires when the value has changed.
    /// </summary>
    public event NumericValueChangedHandler ValueChanged;
    #endregion

    #region Properties
    /// <summary>
    /// Gets the current raw (unscaled) value of the numeric.
    /// </summary>
    public int RawValue
    {
        get
        {
            if (ValueText != null)
            {
                // There is no stored value: the value is parsed back from the displayed text, so
                // ValueFormatter and ValueParser must round-trip. Without ValueText the value is
                // always MinValue.
                return ValueParser(this, ValueText.text);
            }
            return MinValue;
        }
    }

    /// <summary>
    /// Gets the current formatted value of the numeric.
    /// </summary>
    public string FormattedValue
    {
        get
        {
            if (ValueText != null)
            {
                return ValueText.text;
            }
            return string.Empty;
        }
    }
    #endregion

    #region Unity Callbacks
    #region Initialization
    /// <summary>
    /// Subscribes to scroll input.
    /// </summary>
    private void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable keeps exactly one handler while the
        // object is active.
        SensibleInputModule.Instance.Scrolled += OnScrolled;
    }

    /// <summary>
    /// Performs object cleanup.
    /// </summary>
    private void OnDisable()
    {
        SensibleInputModule.Instance.Scrolled -= OnScrolled;
    }
    #endregion
    #endregion

    #region Value Methods
    /// <summary>
    /// Increments this instance's value.
    /// </summary>
    public void Increment()
    {
        // The step starts from the parsed value, and SetValue then wraps or clamps the result.
        SetValue(RawValue + Step, true);
    }

    /// <summary>
    /// Decrements this instance's value.
    /// </summary>
    public void Decrement()
    {
        SetValue(RawValue - Step, true);
    }

    /// <summary>
    /// Parses the specified value from formatted text.
    /// </summary>
    /// <param name="valueString">The value string.</param>
    /// <param name="raiseEvent">A value indicating whether to raise the value changed event.</param>
    public void ParseValue(string valueString, bool raiseEvent)
    {
        SetValue(ValueParser(this, valueString), raiseEvent);
    }

    /// <summary>
    /// Sets the specified value.
    /// </summary>
    /// <param name="newValue">The new value.</param>
    /// <param name="raiseEvent">A value indicating whether to raise an event for the value changed.</param>
    public void SetValue(int newValue, bool raiseEvent)
    {
        if (AllowWrap)
        {
            // Wrapping jumps to the opposite end instead of carrying the remainder. For example,
            // with range 0–9 and Step 3, 8 goes to 11 and becomes 0.
            if (newValue > MaxValue)
            {
                newValue = MinValue;
            }
            else if (newValue < MinValue)
            {
                newValue = MaxValue;
            }
        }
        else
        {
            newValue = Mathf.Clamp(newValue, MinValue, MaxValue);
        }

        // This must be read before the text is overwritten, because RawValue parses the text.
        var oldValue = RawValue;
        if (ValueText != null)
        {
            // Without ValueText the new value is not kept anywhere, and only the event carries it.
            ValueText.text = ValueFormatter(this, newValue);
        }

        if (raiseEvent && ValueChanged != null)
        {
            ValueChanged(this, newValue, oldValue);
        }
    }
    #endregion

    #region Event Callbacks
    /// <summary>
    /// Callback for when the user has scrolled an input.
    /// </summary>
    /// <param name="target">The sensible object that received the event, if any.</param>
    /// <param name="direction">The direction of the scroll.</param>
    private void OnScrolled(GameObject target, Vector2 direction)
    {
        // Only scrolls aimed at this object count, and only when they are mostly horizontal.
        if (target != gameObject)
        {
            return;
        }
        if (Mathf.Abs(direction.x) <= Mathf.Abs(direction.y))
        {
            return;
        }
        if (direction.x > 0)
        {
            Increment();
        }
        else
        {
            Decrement();
        }
    }
    #endregion
}
