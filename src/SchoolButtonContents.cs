/*
 * Inspector-serializable group tying a skill type to its button, state sprites and label.
 */
using System;
using UnityEngine;

[Serializable]
public class SchoolButtonContents
{
	public Skill.Type skillType;

	public UIButton button;

	public GameObject activeSprite;

	public GameObject disableSprite;

	public UILabel label;
}
