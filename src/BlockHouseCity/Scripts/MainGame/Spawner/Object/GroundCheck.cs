/*
 * A trigger zone that ignores Block colliders. For each GameConfigs.TAG_GROUND_CHECK entry the
 * other collider's tag matches, it raises OnPointTrigger with the point at the same index of
 * POINT_GROUND_CHECK.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GroundCheck : MonoBehaviour
{
	public Action<int> OnPointTrigger = (int a) => { };
	List<int> listPointTriggered = new List<int>();

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.CompareTag("Block") == true)
		{
			return;
		}
		for (int i = 0; i < GameConfigs.TAG_GROUND_CHECK.Length; i++)
		{
			string tag = GameConfigs.TAG_GROUND_CHECK[i];
			int point = GameConfigs.POINT_GROUND_CHECK[i];
			if (other.CompareTag(tag))
			{
				listPointTriggered.Add(point);
				OnPointTrigger(point);
			}
		}
	}
}
