/*
 * Plays sound effects through a fixed pool of reusable playback slots per effect, and picks at
 * random among several effects. SFXInstance fills an empty slot first, otherwise reuses a stopped
 * one, and returns false when every slot is busy. SFXVariety forwards each request to one randomly
 * chosen pool with centred pan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace RaldeRex
{
	public class SFXInstance
	{
		public SoundEffect SFX;
		/// <summary>
		/// One slot per simultaneous voice; a null slot has never been used and is filled on
		/// demand.
		/// </summary>
		public SoundEffectInstance[] instance;
		private int numSounds;
		
		public SFXInstance(SoundEffect sfx, int size)
		{
			instance=new SoundEffectInstance[size];
			SFX=sfx;
			numSounds=size;
		}
		
		/// <summary>
		/// Takes the first free slot in index order, so with size 3 and slots 0 and 1 still
		/// playing, slot 2 is used; pitch resets to 0.
		/// </summary>
		public bool Play(float volume, float lrPan)
		{
			for(int i=0;i<numSounds;++i)
			{
				if(instance[i]==null)
				{
					instance[i]=SFX.Play(volume,0,lrPan,false);
					return true;
				}
				else if(instance[i].State==SoundState.Stopped)
				{
					instance[i].Resume();
					instance[i].Volume=volume;
					instance[i].Pan=lrPan;
					instance[i].Pitch=0;
					return true;	
				}
			}
			return false;
		}
		
		/// <summary>
		/// Same slot search as the two-argument overload, but applies the given pitch.
		/// </summary>
		public bool Play(float volume, float lrPan, float lrPitch)
		{
			for(int i=0;i<numSounds;++i)
			{
				if(instance[i]==null)
				{
					instance[i]=SFX.Play(volume,lrPitch,lrPan,false);
					return true;
				}
				else if(instance[i].State==SoundState.Stopped)
				{
					instance[i].Resume();
					instance[i].Volume=volume;
					instance[i].Pan=lrPan;
					instance[i].Pitch=lrPitch;
					return true;	
				}
			}
			return false;
		}
		
		public bool Play(float volume)
		{
			for(int i=0;i<numSounds;++i)
			{
				if(instance[i]==null)
				{
					instance[i]=SFX.Play(volume,0,0,false);
					instance[i].Volume=volume;
					instance[i].Pan=0;
					return true;
				}
				else if(instance[i].State==SoundState.Stopped)
				{
					instance[i].Resume();
					instance[i].Volume=volume;
					instance[i].Pan=0;
					instance[i].Pitch=0;
					return true;	
				}
			}
			return false;
		}
	}
	
	public class SFXVariety
	{
		private List<SFXInstance> mVarieties;
		private Random mRandom;
		
		public SFXVariety()
		{
			mVarieties=new List<SFXInstance>();
			mRandom=new Random();
		}
		
		public void addSFX(SFXInstance instance)
		{
			mVarieties.Add(instance);		
		}
		
		/// <summary>
		/// At least one pool must be added first: with none, Next(0) returns 0 and indexing the
		/// empty list throws.
		/// </summary>
		public void Play(float volume)
		{
			mVarieties[mRandom.Next(mVarieties.Count)].Play(volume,0);		
		}
	}
}
