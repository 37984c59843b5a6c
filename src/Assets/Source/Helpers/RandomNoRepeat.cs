using UnityEngine;
using System;

/// <summary>
/// Helper class for getting random numbers without repeating.
/// </summary>
/// Usage:
/// RandomNoRepeat nextRand = new RandomNoRepeat(maxValue);
/// index = nextRand.nextValue;
[Serializable]
public class RandomNoRepeat
{
    private int _nextValue = -1;

    public int lastValue { get; private set; }
    public int maxValue { get; private set; }

    public RandomNoRepeat(int maxValue)
    {
        lastValue = -1;
        this.maxValue = maxValue;
    }

    /// <summary>
    /// Resets the last value so the next value is guaranteed to not be the same as the previous one.
    /// </summary>
    public void Reset()
    {
        lastValue = -1;
    }

    /// <summary>
    /// Returns a random value
    /// </summary>
    public int GetNextValue()
    {
        // A single value cannot avoid repeating, so 0 is returned without touching lastValue.
        if (maxValue == 1)
        {
            return 0;
        }

        if (_nextValue == -1)
        {
            _nextValue = CalculateNextValue();
        }

        lastValue = _nextValue;
        // The next value is drawn now so PeekNextValue reports what the following call returns.
        _nextValue = CalculateNextValue();
        return lastValue;
    }

    public int PeekNextValue()
    {
        // Redraws when a restored lastValue collides with the cached next value.
        if (_nextValue == -1 || _nextValue == lastValue)
        {
            _nextValue = CalculateNextValue();
        }

        return _nextValue;
    }

    /// <summary>
    /// Draws from one fewer value and shifts past lastValue. Example: maxValue 5, lastValue 2:
    /// Range(0,4) gives 0..3, with 2→3 and 3→4, so 2 never comes up. With no last value the full
    /// range is used.
    /// </summary>
    private int CalculateNextValue()
    {
        int value;

        if (lastValue == -1)
        {
            value = maxValue;
        }
        else
        {
            value = maxValue - 1;
        }

        int index = UnityEngine.Random.Range(0, value);
        if (lastValue != -1 && index >= lastValue)
        {
            index++;
        }

        return index;
    }

    /**
     * Sets the "last" value, useful for saving/deserializing the RandomNoRepeat.
     */
    public void SetLastValue(int value)
    {
        if (value < -1 || value >= maxValue)
        {
            throw new ArgumentException("Value must be between -1 and " + maxValue);
        }
        lastValue = value;
    }

    /**
     * Sets the "next" value, useful for saving/deserializing the RandomNoRepeat.
     */        
    public void SetNextValue(int value)
    {
        if (value < -1 || value >= maxValue)
        {
            throw new ArgumentException("Value must be between -1 and " + maxValue);
        }

        _nextValue = value;
    }
}
