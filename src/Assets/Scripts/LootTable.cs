/*
 * Builds weighted random loot tables from loot rows. Each LootTable reads one weight column and
 * stores its rows in order with a running total of weight, and Random draws a value up to the last
 * total and returns the first row that reaches it. CreateCombinedCopy merges two tables, adding
 * the weights of rows that match on name, type and quantity, then rebuilds the running totals. In
 * the editor, shard or wrestler rows naming an unknown teammate are not added but collected for
 * PrintWarnings.
 */
using IdleEngine.Modules;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public struct Loot 
{
    public LootType type;
    public string name;
    public int quantity;
	/// <summary>
	/// accumulatedWeight is the running total up to and including this row, and unadulteratedWeight
	/// is the row's own weight. Rows weighted 2 and 3 hold totals of 2 and 5.
	/// </summary>
	public float accumulatedWeight, unadulteratedWeight;
	public const string CIRCUIT_REPLACEMENT_KEYWORD = "{circuit}";
	
	public Loot(LootType type, string name, int quantity, float accumulatedWeight = 0f, float weight = 0f)
	{
		this.type = type;
		this.name = name;
		this.quantity = quantity;
		this.accumulatedWeight = accumulatedWeight;
		unadulteratedWeight = weight;
	}

    public override string ToString()
	{
        return String.Format("{0} ({1}) x{2}, weight {3}", name, type, quantity, accumulatedWeight);
	}
	
	/// <summary>
	/// Two rows with this same key are merged by CreateCombinedCopy.
	/// </summary>
	public string UniqueIdentifier()
	{
		return String.Format("{0}#{1}#{2}", name, type, quantity);
	}
	
	public bool IsValid()
	{
		switch(type)
		{
			case LootType.Shard:
			case LootType.Wrestler:
				return TeammateManager.instance.TeammateForIdentifier(name) != null;
			default:
				return true;
		}
	}
}

public class LootTable
{
	private StringBuilder _invalidLootMessage;
	
	private string _weightHeader;
	private List<Loot> _loot = new List<Loot>();
	
	public LootTable(string weightHeader)
	{
		_weightHeader = weightHeader;
	}

	/// <summary>
	/// A table whose header contains "{circuit}" or "+" accepts no rows at all. A missing column
	/// throws. A weight that fails to parse, or is zero, skips the row. Otherwise the row's total
	/// is its weight plus the previous row's total.
	/// </summary>
	public void ProcessLine(LootType type, string name, int quantity, Dictionary<string, string> weights)
	{
		if(ContainsSpecialKeywork(_weightHeader))
			return;

		string weightStr;
		bool hasHeader = weights.TryGetValue(_weightHeader, out weightStr);
		if(!hasHeader)
			throw new System.ArgumentException("loot.csv does not have header "+ _weightHeader);
		
		float weight = 0;
		float.TryParse(weightStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out weight);
		
		if(weight == 0)
			return;
		
		float totalWeight = 0;
		if(_loot.Count != 0)
			totalWeight = _loot.Last().accumulatedWeight;
		
		Loot newLoot = new Loot(type, name, quantity, weight + totalWeight, weight);
		
		if( newLoot.IsValid() )
		{
			_loot.Add( newLoot );
		}
		else if( Application.isEditor )
		{
			if(_invalidLootMessage == null)
			{
				_invalidLootMessage = new StringBuilder();
				_invalidLootMessage.AppendFormat("<size=18><color=red><b>INVALID LOOT IN TABLE {0}:</b></color></size>", _weightHeader);
			}
			_invalidLootMessage.AppendFormat("\t{0} {1}", newLoot.type, newLoot.name);
		}
	}
	
	private bool ContainsSpecialKeywork(string name)
	{
		return name.Contains(Loot.CIRCUIT_REPLACEMENT_KEYWORD) || name.Contains("+");
	}
	
	public void PrintWarnings()
	{
		if(_invalidLootMessage != null)
		{
			EditorLog.LogWarning( _invalidLootMessage.ToString() );
			_invalidLootMessage = null;
		}
	}
	
	/// <summary>
	/// Requires at least one row, because Last throws on an empty list. With totals 2 and 5, a draw
	/// of 1.5 returns the first row and a draw of 3.0 returns the second.
	/// </summary>
	public Loot Random()
	{
		float randomWeight = UnityEngine.Random.Range(0, _loot.Last().accumulatedWeight);
		
		for(int i = 0; i < _loot.Count; ++i)
		{
			if( randomWeight <= _loot[i].accumulatedWeight )
			{
				return _loot[i];
			}
		}
		
		// Falls back to the first row if no total reaches the draw.
		EditorLog.LogError("Something went wrong with loot table "+ _weightHeader);
		return _loot[0];
	}
	
	public List<Loot> GetPossibleLoot()
	{
		return new List<Loot>(_loot);
	}
	
	/// <summary>
	/// Rows that appear only in the other table are added first, then this table's rows, some with
	/// merged weights, are appended. The totals are then rebuilt from index 1, since the first
	/// entry's total equals its own weight. This {A:2, B:3} merged with other {B:1, C:4} yields C,
	/// A and B weighted 4, 2 and 4, with totals 4, 6 and 10 in that order. The copy does not carry
	/// over the collected warnings.
	/// </summary>
	public LootTable CreateCombinedCopy(LootTable otherTable)
	{
		LootTable retTable = new LootTable(_weightHeader);
		retTable._loot = new List<Loot>();
		Dictionary<string, Loot> combinedLoot = new Dictionary<string, Loot>();
		
		for(int i = 0; i < _loot.Count; ++i)
		{
			var loot = _loot[i];
			Loot l = new Loot(loot.type, loot.name, loot.quantity, loot.unadulteratedWeight, loot.unadulteratedWeight);
			combinedLoot[ l.UniqueIdentifier() ] = l;
		}

		for(int i = 0; i < otherTable._loot.Count; ++i)
		{
			Loot oloot = otherTable._loot[i];
			Loot l;
			if( combinedLoot.TryGetValue( oloot.UniqueIdentifier(), out l ) )
			{
				l.unadulteratedWeight += oloot.unadulteratedWeight;
				l.accumulatedWeight = l.unadulteratedWeight;
				combinedLoot[ l.UniqueIdentifier() ] = l;
			}
			else
			{
				l = new Loot(oloot.type, oloot.name, oloot.quantity, oloot.unadulteratedWeight, oloot.unadulteratedWeight);
				retTable._loot.Add(l);
			}
		}
		
		retTable._loot.AddRange(combinedLoot.Values);
		
		for(int i = 1; i < retTable._loot.Count; ++i)
		{
			Loot l = retTable._loot[i];
			l.accumulatedWeight = l.unadulteratedWeight + retTable._loot[i - 1].accumulatedWeight;
			retTable._loot[i] = l;
		}
		
		return retTable;
	}
}
