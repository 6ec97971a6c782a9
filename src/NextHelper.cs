/*
 * Adds a Next action that selects the following entity sharing this entity's tag and centers the
 * camera on it, cycling through the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NextHelper
{
	private EntityController ec;
	public NextHelper(EntityController ec)
	{
		this.ec = ec;
	}
	
	public NextHelperConfig Config(){
		return ec.c.nextHelperConfig;
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		// A tag override of 0 means the entity's own id is used.
		TagEnum configTag = (Config().tagOverride == 0) ? ec.entityId : Config().tagOverride;
		IList<EntityController> sameConfigList = Main.GetInstance().tagQuery.Get(configTag);

		if (sameConfigList.Count > 1) {
			int index = sameConfigList.IndexOf(ec);
			// Example: with three entities and this one at index 2, the next is index 0; if this
			// entity is absent, IndexOf gives -1 and index 0 is used.
			index = index < sameConfigList.Count - 1 ? index + 1 : 0;
			EntityController nextEntity = sameConfigList[index];

			ActionIconData next = new ActionIconData();
			next.id = "action_next";
			next.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_next");
			next.icon = Tag.GetStringFromTag(nextEntity.entityId);
			next.action = () => {
				Main.GetInstance().inputHandler.DoUnselect(false);
				Main.GetInstance().inputHandler.DoSelect(nextEntity, false);
				Util.CenterCameraOnIsoPosition(nextEntity.isobody.position, () => {});
			};
			actionIconDataList.Add (next);
		}
	}
}
