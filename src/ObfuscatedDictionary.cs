using System.Collections.Generic;

/// <summary>
/// Class <c> ObfuscatedDictionary</c>. Dictionary to store a <c>double</c> value and retrieve a <c>double</c> value given a <c>string</c> key.
/// Values are obfuscated using bitwise complement obfuscation of the long form of doubles to make them harder to hack in memory 
/// (i.e. the string to value binding can be seen in memory, but the values are obfuscated which make it hard to map changes to see which values are the meaningful quantities to adjust)
/// </summary>
public class ObfuscatedDictionary
{
    private Dictionary<string, double> obfuscatedDict = new Dictionary<string, double>();

    public ObfuscatedDictionary()
    {
    }

    public void SetDictionary(Dictionary<string, double> dict)
    {
        this.obfuscatedDict = ObfuscateDictionary(dict);
    }

    public Dictionary<string, double> GetDictionary()
    {
        return ObfuscateDictionary(this.obfuscatedDict);
    }

    public void SetValue(string key, double val)
    {
        this.obfuscatedDict[key] = Obfuscate(val);
    }

    public double GetValue(string key)
    {
        double result = 0;
        // A missing key leaves result at 0 and skips the complement. Complementing it would give
        // all one-bits, a NaN.
        if (this.obfuscatedDict.TryGetValue(key, out result))
        {
            result = Obfuscate(result);
        }
        return result;
    }

    public Dictionary<string, double>.KeyCollection Keys
    {
        get
        {
            return this.obfuscatedDict.Keys;
        }
    }

    private double Obfuscate(double val)
    {
        // Complementing the bits twice restores the original, so this one method both hides and
        // reveals a value. A stored 0.0 becomes all one-bits, which reads as NaN.
        return System.BitConverter.Int64BitsToDouble(~System.BitConverter.DoubleToInt64Bits(val));
    }

    private Dictionary<string,double> ObfuscateDictionary(Dictionary<string,double> dict)
    {
        // Works on a copy, so the caller's dictionary is never altered.
        Dictionary < string, double > retVal = new Dictionary<string, double>(dict);

        // Keys are copied first because assigning entries while enumerating retVal.Keys throws.
        List<string> keys = new List<string>(retVal.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            string key = keys[i];                // Get the key from keys list

            retVal[key] = Obfuscate(retVal[key]);
        }

        return retVal;
    }
}
