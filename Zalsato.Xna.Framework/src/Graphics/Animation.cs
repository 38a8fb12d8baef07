/*
 * Holds an animation loaded through the content pipeline and poses a model from one of its frames.
 * Read builds an instance from a ContentReader: it reads the name, frame rate, duration and bone
 * tree, flattens that tree into Bones, then reads the frames. The Copy methods take one frame and
 * look up each model bone's channel by the bone's name. They write the channel transform, combined
 * with the bone's own transform, into a caller-supplied array indexed by bone index. The absolute
 * variant also folds in the parent's result.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zalsato.Xna.Framework.Graphics
{
	public class Animation
	{

		private string name;
		private TimeSpan duration;
		private float frameRate;
		private AnimationBone rootBone;
		private AnimationBoneCollection bones;
		private AnimationFrameCollection frames;

		public string Name
		{
			get { return this.name; }
			internal set { this.name = value; }
		}

		public TimeSpan Duration
		{
			get { return this.duration; }
			internal set { this.duration = value; }
		}

		public float FrameRate
		{
			get { return this.frameRate; }
			internal set { this.frameRate = value; }
		}

		public AnimationBone RootBone
		{
			get { return this.rootBone; }
			internal set { this.rootBone = value; }
		}

		public AnimationBoneCollection Bones
		{
			get { return this.bones; }
			internal set { this.bones = value; }
		}

		public AnimationFrameCollection Frames
		{
			get { return this.frames; }
			internal set { this.frames = value; }
		}

		/// <summary>
		/// Writes bone-relative transforms: each entry is this frame's channel transform times the
		/// bone's rest transform. The array must reach every bone index that is written, and frame
		/// must be a valid index into Frames.
		/// </summary>
		public void CopyBoneTransformsTo(Model model, Matrix[] transforms, int frame)
		{

			// Get the animation frame.
			AnimationFrame animationFrame = this.Frames[frame];

			for (int i = 0; i < model.Bones.Count; i++)
			{
				ModelBone modelBone = model.Bones[i];

				// Ignore bones whose names start with a tilde.
				if (!modelBone.Name.StartsWith("~"))
				{

					// Get the animation channel.
					AnimationChannel animationChannel = animationFrame.Channels[modelBone.Name];
					// In XNA's row-vector convention the channel transform is applied first, then
					// the bone's own transform. Entries for tilde-named bones keep whatever the
					// caller already put there.
					transforms[modelBone.Index] = animationChannel.Transform * modelBone.Transform;

				}

			}

		}

		/// <summary>
		/// Computes the same per-bone product as CopyBoneTransformsTo, then multiplies it by the
		/// parent's entry, giving a transform into model space.
		/// </summary>
		public void CopyAbsoluteBoneTransformsTo(Model model, Matrix[] transforms, int frame)
		{

			// Get the animation frame.
			AnimationFrame animationFrame = this.Frames[frame];

			for (int i = 0; i < model.Bones.Count; i++)
			{
				ModelBone modelBone = model.Bones[i];

				// Ignore bones whose names start with a tilde.
				if (!modelBone.Name.StartsWith("~"))
				{

					// Get the animation channel.
					AnimationChannel animationChannel = animationFrame.Channels[modelBone.Name];
					transforms[modelBone.Index] = animationChannel.Transform * modelBone.Transform;
					if (modelBone.Parent != null)
					{
						// Reads the parent's entry from this same array. It relies on each parent
						// being handled earlier in the loop, so parents must come before their
						// children in model.Bones.
						transforms[modelBone.Index] = transforms[modelBone.Index] * transforms[modelBone.Parent.Index];
					}

				}

			}

		}

		/// <summary>
		/// The reads must stay in the exact order the content writer emitted them: name, frame
		/// rate, duration, bone tree, frame count, then the frames.
		/// </summary>
		internal static Animation Read(ContentReader input)
		{

			// Ensure the input is not null.
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			Animation animation = new Animation();

			animation.Name = input.ReadObject<string>();
			animation.FrameRate = input.ReadSingle();
			animation.Duration = input.ReadObject<TimeSpan>();

			animation.RootBone = AnimationBone.Read(input, null);

			List<AnimationBone> bones = new List<AnimationBone>();
			FlattenBones(animation.RootBone, bones);

			animation.Bones = new AnimationBoneCollection(bones);

			AnimationFrame[] animationFrames = new AnimationFrame[input.ReadInt32()];
			for (int i = 0; i < animationFrames.Length; i++)
			{
				animationFrames[i] = AnimationFrame.Read(input);
			}
			animation.Frames = new AnimationFrameCollection(animationFrames);

			return animation;

		}

		/// <summary>
		/// Walks the tree depth-first in pre-order, so the root lands at index 0 and every bone is
		/// listed before its descendants.
		/// </summary>
		private static void FlattenBones(AnimationBone bone, IList<AnimationBone> list)
		{

			list.Add(bone);

			foreach (AnimationBone childBone in bone.Children)
			{
				FlattenBones(childBone, list);
			}

		}

		public class AnimationFrameCollection : ReadOnlyCollection<AnimationFrame>
		{

			public AnimationFrameCollection(IList<AnimationFrame> list) :
				base(list)
			{

			}
		}

	}
}
