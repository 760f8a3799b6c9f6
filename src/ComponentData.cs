/*
 * Plain record describing one board slot before it is built: plug counts, the type and hardwired
 * value of each plug, shape flags, rotation and row. The constructor that takes an empty flag sets
 * both plug counts to zero when that flag is true.
 */
using UnityEngine;
using System;

public class ComponentData : System.IComparable {

	public int inputCount;
	public int outputCount;
	
	public int[] types = new int[4];
	public int[] hardwiredTo = new int[4];

	public bool single;
	public bool empty;
	public float zRotation;
	public bool centered;
	public bool blank;

	public bool switcher;

	public bool touched;

	public int row;

	public bool positionSwitched;

	public bool isModuleInput;
	public bool isModuleOutput;

	public ComponentData()
	{
	}

	public ComponentData(bool single, bool empty, bool centered, bool blank, bool switcher, int row)
	{
		this.single = single;
		this.empty = empty;
		this.centered = centered;
		this.blank = blank;
		this.switcher = switcher;
		if(empty)
		{
			inputCount = 0;
			outputCount = 0;
		}
		this.row = row;
	}

	public ComponentData(int inputCount, int outputCount, int[] types, bool single, bool empty, bool switcher)
	{
		this.inputCount = inputCount;
		this.outputCount = outputCount;
		this.types = types;
		this.single = single;
		this.empty = empty;
		this.switcher = switcher;
	}

	/// <summary>
	/// Each slot of types is mapped through shuffledTypes. When the mapped value would be 2 or 3,
	/// the slot instead gets 2 or 3 at random with even odds. All four slots are remapped, unused
	/// ones included, so each must be a valid index into shuffledTypes.
	/// </summary>
	public void ShuffleTypes(int[] shuffledTypes)
	{
		for(int i = 0; i < types.Length; i++)
		{
			//pyramid can't shuffled. it stays always the same type
			if(shuffledTypes[types[i]] != 2 && shuffledTypes[types[i]] != 3)
			{
				types[i] = shuffledTypes[types[i]];
			} else
			{
				types[i] = UnityEngine.Random.value > 0.5f ? 2 : 3;
			}
		}
	}

	int IComparable.CompareTo(object obj)
	{
		return 1;
	}
}
