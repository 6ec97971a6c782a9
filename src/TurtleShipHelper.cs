/*
 * Controls the turtle ship event entity. At the peaceful home it stays hidden; otherwise it fades
 * in and links to the admiral Yi entity found by tag, then fades out and removes itself once that
 * entity is missing or dead. PerformSpellAttack uses the first effect of the given spell level to
 * deal area damage at the target, either when a fired projectile lands or after a deterministic
 * half-second delay.
 */
using UnityEngine;

public class TurtleShipHelper
{
	private EntityController ec = null;

	private EntityController m_refAdmiralYi = null;

	public TurtleShipHelper (EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset () { }
	public void OnRemovedFromSimulation () { }
	public void InitOnceOnCreateNew () { }

	public void OnAddedToSimulation ()
	{
		m_refAdmiralYi = null;
		if (Main.GetInstance ().IsAtPeacefulHome ()) {
			this.ec.display.Hide ();
			return;
		}
		else {
			this.ec.ChangeDisplayState (TagEnum.walk, TagEnum.NULL);
			this.ec.display.FadeIn (delegate {
				return;
			}, 3f);
			m_refAdmiralYi = Main.GetInstance ().tagQuery.GetOne(TagEnum.event_admiral_yi);
		}
	}

	public void FixedUpdate()
	{
		if (Main.GetInstance ().IsAtPeacefulHome ()) {
			return;
		}

		// When the admiral is missing or dead, the fade-out callback deletes the ship's object and
		// takes it out of the simulation.
		if (this.m_refAdmiralYi == null || this.m_refAdmiralYi.IsDead()) {
			this.ec.display.FadeOut (delegate {
				Main.GetInstance().DeleteGameObject(this.ec);
				Main.GetInstance().RemoveFromSimulation(this.ec);
			});
		}
	}

	public void PerformSpellAttack (SpellConfig spell, int spellLevel, Vector3 targetLocation) {
		// Does nothing when the spell level has no effects; only the first effect is used.
		if (spell.GetSpellLevel (spellLevel).effects.Count > 0) {
			SpellEffectConfig effect = spell.GetSpellLevel (spellLevel).effects [0];

			//cannon balls
			if (spell.projectileHitAnimation != TagEnum.NULL) {
				AudioMgr.Play (this.ec, AudioClipAction.Attack);

				// Projectiles start from the fixed turtle ship location, not from the entity's
				// position, shifted by the spell's offsets.
				Vector3 start = TroopAttackHelper.GetProjectileStartingPos (GlobalVars.TurtleShipLoc, spell.projectileAnimationHeightOffset);
				start.x += spell.projectileOffsetX;
				start.y += spell.projectileOffsetY;

				Projectile.Fire (spell.projectileAnimation, start, targetLocation, delegate {
					Util.DoAoeDamage(effect, TagEnum.trade_turtle_boat, effect.amount, spell.radius, targetLocation, Main.GetInstance().battleMgr.GetAttackerModel());

					AudioMgr.Play(TagEnum.cannon_impact);

					ParticleEffectsMgr.instance.Play (spell.projectileHitAnimation, IsoTransform.iso2Screen(targetLocation), 3);
				});

			//cannons
			} else {
				Main.GetInstance ().battleMgr.WaitSecondsDeterministic (0.5f, delegate {
					Util.DoAoeDamage(effect, TagEnum.trade_turtle_boat, effect.amount, spell.radius, targetLocation, Main.GetInstance().battleMgr.GetAttackerModel());
				});
			}

			if (spell.forwardAttackParticle != TagEnum.NULL) {
				this.ec.FireParticleInForward (spell.forwardAttackParticle, spell.forwardAttackParticleHeightOffset, spell.forwardAttackParticleOffsetX, spell.forwardAttackParticleOffsetY);
			}
		}
	}
}
