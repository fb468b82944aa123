/*
 * Serializable so Unity can edit this sprite list in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class Block
{
    public Sprite[] ArraySprite;
}
