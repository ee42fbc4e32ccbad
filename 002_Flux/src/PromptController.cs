/*
 * Base prompt controller with no-op sprite, text and colour setters and a SpriteCount of zero;
 * subclasses override these, and Progress only stores its value.
 */
using System;
using UnityEngine;

public class PromptController : MonoBehaviour
{
	public virtual int SpriteCount
	{
		get
		{
			return 0;
		}
	}

	public virtual void SetSprite(int index, string spriteId)
	{
	}

	public virtual void SetText(string message)
	{
	}

	public virtual void SetColor(Color clr)
	{
	}

	public virtual float Progress { get; set; }
}
