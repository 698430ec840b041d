/*
 * Field holder for a saved objective. _savetype records which Create method filled it: 0 for
 * CreateP, 1 for CreateR and 2 for CreateD. Fields that method does not set keep their previous
 * values.
 */
using UnityEngine;

public class PassengersObjectiveSave
{
	public string _from;
	public string _to;
	public int _passengers;
	public int _dropobject;
	public int _area;
	public int _savetype;

	public void CreateP(string from, string to, int passengers)
	{
		this._from = from;
		this._to = to;
		this._passengers = passengers;
		this._savetype = 0;
	}

	public void CreateR(int area, string from)
	{
		this._from = from;
		this._area = area;
		this._savetype = 1;
	}

	public void CreateD(int area, int dropobject, string from)
	{
		this._from = from;
		this._dropobject = dropobject;
		this._area = area;
		this._savetype = 2;
	}

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}
