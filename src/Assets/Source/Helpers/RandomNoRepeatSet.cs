using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Helper class for getting random numbers without repeating last N values.
/// Values returned are index values from 0 to maxValue - 1.
/// Values are tracked N-1 and up to current.
/// </summary>
public class RandomNoRepeatSet
{
    private Queue<int> _lastValues;
    
    public int[] lastValues { get { return _lastValues.ToArray(); } }
    public int maxValue { get; private set; }
    public int noRepeatCount { get; private set; }
    
    public RandomNoRepeatSet(int maxValue, int noRepeatCount)
    {
        // At least one value must lie outside the history.
        if (noRepeatCount >= maxValue)
        {
            throw new ArgumentException("Must have at least "+(noRepeatCount+1)+" values in order to not repeat any of the last "+noRepeatCount);
        }
        _lastValues = new Queue<int>(noRepeatCount);
        this.maxValue = maxValue;
        this.noRepeatCount = noRepeatCount;
    }

    /// <summary>
    /// Returns a random value that does not match any of the last N random values.
    /// </summary>
    public int GetNextValue()
    {
        return GetNextValueExcluding(null);
    }

    /// <summary>
    /// Excluded values are sorted ascending, and a draw from the remaining count is shifted past
    /// each one in turn. Example: maxValue 6, excluded {1,3}: draws 0..3 map to 0, 2, 4, 5.
    /// Exclusions are not remembered; only the result enters the history.
    /// </summary>
    public int GetNextValueExcluding(List<int> exclusions)
    {
        List<int> values = new List<int>();
        values.AddRange(_lastValues);
        if (exclusions != null)
        {
            for (int i = 0; i < exclusions.Count; i++)
            {
                if (!values.Contains(exclusions[i]))
                {
                    values.Add(exclusions[i]);
                }
            }
        }
        values.Sort();

        int allowableValues = maxValue - values.Count;
        if (allowableValues <= 0)
        {
            throw new ArgumentException("Must have at least "+(values.Count+1)+" values in order to not repeat any of the last "+values.Count);
        }

        int index = UnityEngine.Random.Range(0, allowableValues);
        for (int i = 0; i < values.Count; i++)
        {
            if (index >= values[i]) {
                index++;
            }
        }
        // The history keeps at most noRepeatCount entries, dropping the oldest. With noRepeatCount
        // 0 nothing is kept.
        if (_lastValues.Count > 0 && _lastValues.Count >= noRepeatCount)
        {
            _lastValues.Dequeue();
        }
        if (noRepeatCount > 0)
        {
            _lastValues.Enqueue(index);
        }
        return index;
    }        

    /**
     * Sets the "last" value, useful for saving/deserializing the RandomNoRepeat.
     */        
    public void SetLastValues(List<int> values)
    {
        // Keeps only the last noRepeatCount entries of values, oldest first in the queue.
        int lastN = Mathf.Min(values.Count, noRepeatCount);
        _lastValues.Clear();

        for (int i = values.Count - lastN; i < values.Count; i++)
        {
            _lastValues.Enqueue(values[i]);
        }
    }
}
