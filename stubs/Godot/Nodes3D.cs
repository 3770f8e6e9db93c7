// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;

namespace Godot
{
	/// <summary>
	/// A node in 3D space: its transform relative to the parent Node3D (position, Euler rotation in
	/// order YXZ, scale), the global transform through the Node3D parents, and visibility.
	/// </summary>
	public partial class Node3D : Node
	{
		Vector3 position;
		Vector3 rotation;
		Vector3 scale = Vector3.One;
		bool visible = true;

		public Vector3 Position
		{
			get => position;
			set => position = value;
		}

		public Vector3 Rotation
		{
			get => rotation;
			set => rotation = value;
		}

		public Vector3 RotationDegrees
		{
			get => new Vector3(Mathf.RadToDeg(rotation.X), Mathf.RadToDeg(rotation.Y), Mathf.RadToDeg(rotation.Z));
			set => rotation = new Vector3(Mathf.DegToRad(value.X), Mathf.DegToRad(value.Y), Mathf.DegToRad(value.Z));
		}

		public Vector3 Scale
		{
			get => scale;
			set => scale = value;
		}

		public Basis Basis
		{
			get => Basis.FromEuler(rotation) * Basis.FromScale(scale);
			set
			{
				scale = value.Scale;
				rotation = value.GetEuler();
			}
		}

		public Transform3D Transform
		{
			get => new Transform3D(Basis, position);
			set
			{
				Basis = value.Basis;
				position = value.Origin;
			}
		}

		Node3D parentNode3D => GetParent() as Node3D;

		public Transform3D GlobalTransform
		{
			get => parentNode3D is Node3D parent ? parent.GlobalTransform * Transform : Transform;
			set => Transform = parentNode3D is Node3D parent ? parent.GlobalTransform.AffineInverse() * value : value;
		}

		public Vector3 GlobalPosition
		{
			get => GlobalTransform.Origin;
			set
			{
				Transform3D global = GlobalTransform;
				global.Origin = value;
				GlobalTransform = global;
			}
		}

		public bool Visible
		{
			get => visible;
			set => visible = value;
		}

		public void Show() => Visible = true;

		public void Hide() => Visible = false;

		/// <summary>
		/// Visible itself and through every Node3D parent, and in the tree.
		/// </summary>
		public bool IsVisibleInTree()
		{
			if (!IsInsideTree()) return false;
			for (Node3D node = this; node != null; node = node.parentNode3D)
				if (!node.visible) return false;
			return true;
		}

		/// <summary>
		/// Turns the node so that its -Z axis points at the target (global), keeping its scale.
		/// </summary>
		public void LookAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
		{
			Vector3 origin = GlobalPosition;
			if (origin.IsEqualApprox(target))
			{
				GD.PushError("Node origin and target are in the same position, LookAt() failed.");
				return;
			}
			Vector3 original_scale = scale;
			GlobalTransform = new Transform3D(Basis.LookingAt(target - origin, up ?? Vector3.Up, useModelFront), origin);
			scale = original_scale;
		}

		/// <summary>
		/// Moves by the offset in the node's own axes.
		/// </summary>
		public void Translate(Vector3 offset)
		{
			position += Basis * offset;
		}

		public void GlobalTranslate(Vector3 offset)
		{
			GlobalPosition += offset;
		}
	}

	/// <summary>
	/// A perspective camera (vertical field of view in degrees) looking along its -Z axis.
	/// </summary>
	public partial class Camera3D : Node3D
	{
		bool current;

		public float Fov { get; set; } = 75f;
		public float Near { get; set; } = 0.05f;
		public float Far { get; set; } = 4000f;

		/// <summary>
		/// Whether this is the camera of its viewport (the last made current, or else the first in
		/// the tree).
		/// </summary>
		public bool Current
		{
			get
			{
				Viewport viewport = GetViewport();
				return viewport != null ? viewport.GetCamera3D() == this : current;
			}
			set
			{
				current = value;
				Viewport viewport = GetViewport();
				if (viewport == null) return;
				if (value) viewport.current_camera = this;
				else if (viewport.current_camera == this) viewport.current_camera = null;
			}
		}

		public void MakeCurrent() => Current = true;

		public void ClearCurrent(bool enableNext = true) => Current = false;

		internal override void enterTreeInternal()
		{
			if (current) GetViewport().current_camera = this;
		}

		internal override void exitTreeInternal()
		{
			Viewport viewport = GetViewport();
			if (viewport != null && viewport.current_camera == this) viewport.current_camera = null;
		}

		Vector2 viewportSize()
		{
			Viewport viewport = GetViewport();
			return viewport != null ? viewport.GetVisibleRect().Size : new Vector2(1152, 648);
		}

		Transform3D cameraTransform()
		{
			Transform3D global = GlobalTransform;
			return new Transform3D(global.Basis.Orthonormalized(), global.Origin);
		}

		/// <summary>
		/// Where the ray through a screen point starts: the camera's position.
		/// </summary>
		public Vector3 ProjectRayOrigin(Vector2 screenPoint) => cameraTransform().Origin;

		/// <summary>
		/// The direction (global, unit) of the ray through a screen point (pixels, y down).
		/// </summary>
		public Vector3 ProjectRayNormal(Vector2 screenPoint)
		{
			Vector2 size = viewportSize();
			float half_height = Near * MathF.Tan(Mathf.DegToRad(Fov) * 0.5f);
			float half_width = half_height * (size.X / size.Y);
			Vector3 local = new Vector3(
				(screenPoint.X / size.X * 2f - 1f) * half_width,
				((1f - screenPoint.Y / size.Y) * 2f - 1f) * half_height,
				-Near).Normalized();
			return (cameraTransform().Basis * local).Normalized();
		}

		/// <summary>
		/// The screen point (pixels, y down) where a global position shows.
		/// </summary>
		public Vector2 UnprojectPosition(Vector3 worldPoint)
		{
			Vector2 size = viewportSize();
			Vector3 local = cameraTransform().Inverse() * worldPoint;
			if (local.Z == 0) return Vector2.Zero;
			float tan_half = MathF.Tan(Mathf.DegToRad(Fov) * 0.5f);
			float x = local.X / -local.Z / (tan_half * (size.X / size.Y));
			float y = local.Y / -local.Z / tan_half;
			return new Vector2((x + 1f) * 0.5f * size.X, (1f - (y + 1f) * 0.5f) * size.Y);
		}

		public bool IsPositionBehind(Vector3 worldPoint)
		{
			Transform3D t = cameraTransform();
			return -t.Basis.Z.Dot(worldPoint - t.Origin) < Near;
		}
	}

	public partial class GeometryInstance3D : Node3D
	{
		public Material MaterialOverride { get; set; }
	}

	public partial class MeshInstance3D : GeometryInstance3D
	{
		public Mesh Mesh { get; set; }
	}

	public partial class Sprite3D : GeometryInstance3D
	{
		public Texture2D Texture { get; set; }
	}

	public partial class Label3D : GeometryInstance3D
	{
		public string Text { get; set; } = "";
	}
}
