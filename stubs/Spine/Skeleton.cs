// Stand-in for the Spine runtime's Skeleton, SkeletonData, Bone, Slot, Skin and attachments. Without exported skeleton files,
// the data finds animations, bones and slots on demand by name (a blank placeholder: a default duration, setup pose at the origin).
using System;

namespace Spine
{
	public class SkeletonData
	{
		/// <summary>Duration given to an animation first asked for by name.</summary>
		public const float DefaultAnimationDuration = 1f;

		public ExposedList<Animation> Animations = new ExposedList<Animation>();
		public ExposedList<BoneData> Bones = new ExposedList<BoneData>();
		public ExposedList<SlotData> Slots = new ExposedList<SlotData>();

		public SkeletonData()
		{
			Bones.Add(new BoneData("root", null));
		}

		public Animation FindAnimation(string animationName)
		{
			if (animationName == null)
				throw new ArgumentNullException("animationName");
			foreach (Animation animation in Animations)
			{
				if (animation.Name == animationName)
					return animation;
			}
			// Spine returns null for an unknown animation name; this stub instead adds a blank one
			// lasting DefaultAnimationDuration and returns it.
			Animation added = new Animation(animationName, new ExposedList<Timeline>(), DefaultAnimationDuration);
			Animations.Add(added);
			return added;
		}

		public BoneData FindBone(string boneName)
		{
			foreach (BoneData bone in Bones)
			{
				if (bone.Name == boneName)
					return bone;
			}
			// Spine returns null for an unknown bone; here a new bone parented to the root is
			// added.
			BoneData added = new BoneData(boneName, Bones.Items[0]);
			Bones.Add(added);
			return added;
		}

		public SlotData FindSlot(string slotName)
		{
			foreach (SlotData slot in Slots)
			{
				if (slot.Name == slotName)
					return slot;
			}
			// Spine returns null for an unknown slot; here a slot on the root bone is added.
			SlotData added = new SlotData(slotName, Bones.Items[0]);
			Slots.Add(added);
			return added;
		}
	}

	public class BoneData
	{
		public string Name;
		public BoneData Parent;
		public float x, y, rotation, scaleX = 1, scaleY = 1;

		public BoneData(string name, BoneData parent)
		{
			Name = name;
			Parent = parent;
		}
	}

	public class SlotData
	{
		public string Name;
		public BoneData BoneData;

		public SlotData(string name, BoneData boneData)
		{
			Name = name;
			BoneData = boneData;
		}
	}

	public class Skin
	{
		public string Name;
	}

	public class Attachment
	{
		public string Name;

		public Attachment(string name)
		{
			Name = name;
		}
	}

	/// <summary>A mesh bound to its slot's bone: vertices are x, y pairs in bone space.</summary>
	public class SkinnedMeshAttachment : Attachment
	{
		public float[] vertices = new float[0];
		public float[] uvs = new float[0];

		public SkinnedMeshAttachment(string name) : base(name)
		{
		}

		public void ComputeWorldVertices(Slot slot, float[] worldVertices)
		{
			Bone bone = slot.Bone;
			for (int i = 0; i + 1 < vertices.Length; i += 2)
			{
				float vx = vertices[i], vy = vertices[i + 1];
				worldVertices[i] = vx * bone.a + vy * bone.b + bone.worldX;
				worldVertices[i + 1] = vx * bone.c + vy * bone.d + bone.worldY;
			}
		}
	}

	public class Bone
	{
		public BoneData data;
		public Bone Parent;
		public float x, y, rotation, scaleX, scaleY;
		public float worldX, worldY;
		internal float a = 1, b, c, d = 1, worldRotation;

		public Bone(BoneData data, Bone parent)
		{
			this.data = data;
			Parent = parent;
			SetToSetupPose();
		}

		public float ScaleX { get { return scaleX; } set { scaleX = value; } }
		public float ScaleY { get { return scaleY; } set { scaleY = value; } }
		public float WorldX { get { return worldX; } }
		public float WorldY { get { return worldY; } }
		public float WorldRotation { get { return worldRotation; } }

		private void SetToSetupPose()
		{
			x = data.x;
			y = data.y;
			rotation = data.rotation;
			scaleX = data.scaleX;
			scaleY = data.scaleY;
		}

		/// <summary>World position, rotation and axes from the parent's world transform and the local values.</summary>
		public void UpdateWorldTransform()
		{
			float radians = rotation * (float)Math.PI / 180f;
			float la = (float)Math.Cos(radians) * scaleX, lb = -(float)Math.Sin(radians) * scaleY;
			float lc = (float)Math.Sin(radians) * scaleX, ld = (float)Math.Cos(radians) * scaleY;
			if (Parent == null)
			{
				worldX = x;
				worldY = y;
				a = la; b = lb; c = lc; d = ld;
				worldRotation = rotation;
				return;
			}
			worldX = Parent.a * x + Parent.b * y + Parent.worldX;
			worldY = Parent.c * x + Parent.d * y + Parent.worldY;
			a = Parent.a * la + Parent.b * lc;
			b = Parent.a * lb + Parent.b * ld;
			c = Parent.c * la + Parent.d * lc;
			d = Parent.c * lb + Parent.d * ld;
			worldRotation = Parent.worldRotation + rotation;
		}
	}

	public class Slot
	{
		public SlotData Data;
		public Bone Bone;
		public Attachment Attachment;
		public float R = 1, G = 1, B = 1, A = 1;

		public Slot(SlotData data, Bone bone)
		{
			Data = data;
			Bone = bone;
		}
	}

	public class Skeleton
	{
		public SkeletonData Data;
		public ExposedList<Bone> bones = new ExposedList<Bone>();
		public ExposedList<Slot> Slots = new ExposedList<Slot>();
		public Skin Skin;
		public float R = 1, G = 1, B = 1, A = 1;
		public float Time;

		public Skeleton(SkeletonData data)
		{
			Data = data;
			foreach (BoneData boneData in data.Bones)
				AddBone(boneData);
			foreach (SlotData slotData in data.Slots)
				Slots.Add(new Slot(slotData, FindBone(slotData.BoneData.Name)));
		}

		public ExposedList<Bone> Bones
		{
			get { return bones; }
		}

		/// <summary>Skins come with exported data; here a skin is known by its name.</summary>
		public void SetSkin(string skinName)
		{
			// Spine throws ArgumentException for a skin it cannot find; here any name is accepted.
			Skin = new Skin { Name = skinName };
		}

		private Bone AddBone(BoneData boneData)
		{
			Bone bone = new Bone(boneData, boneData.Parent == null ? null : FindBone(boneData.Parent.Name));
			bones.Add(bone);
			return bone;
		}

		public Bone FindBone(string boneName)
		{
			foreach (Bone bone in bones)
			{
				if (bone.data.Name == boneName)
					return bone;
			}
			// Spine returns null for an unknown bone; here the bone is added to the data and to
			// this skeleton.
			return AddBone(Data.FindBone(boneName));
		}

		public Slot FindSlot(string slotName)
		{
			foreach (Slot slot in Slots)
			{
				if (slot.Data.Name == slotName)
					return slot;
			}
			SlotData data = Data.FindSlot(slotName);
			Slot added = new Slot(data, FindBone(data.BoneData.Name));
			Slots.Add(added);
			return added;
		}

		/// <summary>Without skins from exported data, an attachment is known by its name in the slot.</summary>
		public Attachment GetAttachment(string slotName, string attachmentName)
		{
			Slot slot = FindSlot(slotName);
			if (slot.Attachment != null && slot.Attachment.Name == attachmentName)
				return slot.Attachment;
			// Spine returns null when no skin holds the attachment; here a new attachment of that
			// name is returned.
			return new Attachment(attachmentName);
		}

		public void Update(float delta)
		{
			Time += delta;
		}

		/// <summary>Bones are kept parents first, so one pass updates every world transform.</summary>
		public void UpdateWorldTransform()
		{
			for (int i = 0; i < bones.Count; i++)
				bones.Items[i].UpdateWorldTransform();
		}
	}
}
