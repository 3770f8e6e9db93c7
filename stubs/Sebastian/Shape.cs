// Replacement for the outside Sebastian.Geometry code (ear-clipping triangulation), written for this project (see README).
using Godot;
using System.Collections.Generic;

namespace Sebastian.Geometry
{
	/// <summary>
	/// One outline: its points in order, in the XZ plane (Y is kept as given).
	/// </summary>
	public class Shape
	{
		public List<Vector3> points = new List<Vector3>();
	}
}
