/*
 * Plain data for one action entry: its label, id, cost and cost resource, and the delegate to run
 * for it.
 */
using System;

public class ActionIconData
{
	public string title;

	public string id;

	public float cost;

	public TagEnum costType;

	public int citizensConsumed;

	public double time;

	public CanDoDelegate canDo;

	public bool showOnMove;

	public string icon;

	public Action action;

	public EntityController ent;

	public bool showDiscount;

	public bool wasUpdated;
}
