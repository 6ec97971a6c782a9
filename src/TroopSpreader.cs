/*
 * Picks destination points around a target so several attackers fan out instead of stacking on one
 * spot. A static dictionary keeps one TargetRecord per target. Its counter alternates new requests
 * between the left and right side of the line from target to attacker and grows the angular offset
 * with each request. RequestPosition places ground troops along a spread angle, about attack range
 * from the target's attack bounds, with a small random jitter. RequestPositionAirHover places
 * hovering units on a circle of the given range at fixed angle steps. ReleasePosition steps a
 * target's counter back, and FreeTarget drops its record.
 */
using System.Collections.Generic;
using UnityEngine;

public class TroopSpreader
{
	public static float PI_OVER_30 = Mathf.PI / 30f;
	/// <summary>
	/// Width of the spread arc, one third of pi (60 degrees); ground offsets wrap within it, and
	/// the random jitter spans a fifth of it each way.
	/// </summary>
	public static float SPREAD_MAX_DELTA = Mathf.PI * 0.33333334f;
	/// <summary>
	/// Air hover counters wrap to zero once they pass this value.
	/// </summary>
	private static int NUM_AIRHOVER_PLACEMENTS = 20;
	/// <summary>
	/// Angle step between neighbouring air hover spots, pi/32 (about 5.6 degrees).
	/// </summary>
	private static float AIRHOVER_RADIANS_SPACING = Mathf.PI / 32f;
	/// <summary>
	/// Shared by all callers and keyed by target; a record lives until FreeTarget removes it.
	/// </summary>
	private static Dictionary<EntityController, TargetRecord> m_targetRecords = new Dictionary<EntityController, TargetRecord>();

	private class TargetRecord
	{
		public List<Vector2>	m_takenPositions = new List<Vector2>();
		public int				counter = 0;


		/// <summary>
		/// Removes the most recently added position and does nothing when the list is empty.
		/// </summary>
		public void ReleasePosition() {
			if (m_takenPositions.Count > 0) {
				m_takenPositions.RemoveAt (m_takenPositions.Count-1);
			}
		}
	}

	private enum Side {
		LEFT = 0,
		RIGHT
	}

	/// <summary>
	/// Does nothing when the target has no record; otherwise stepping the counter back makes the
	/// next request reuse the previous spread step.
	/// </summary>
	public static void ReleasePosition(EntityController target) {
		TargetRecord targetRecord;
		m_targetRecords.TryGetValue (target, out targetRecord);
		if (targetRecord != null) {
			--targetRecord.counter;
			targetRecord.ReleasePosition ();
		}
	}

	public static Vector2 RequestPosition(EntityController source, EntityController target, Vector3 fromPosition, float range)
	{
		// The side and count passed here are not what is used, because the record's counter
		// decides both.
		return GetTroopSpreadPosition (source, target, Side.RIGHT, 0, fromPosition, range);
	}

	private static Vector2 GetTroopSpreadPosition(EntityController source,
		EntityController target,
		Side side,
		int count,
		Vector3 fromPosition,
		float range)
	{
		Vector2 destinationPosition;

		TargetRecord targetRecord;
		m_targetRecords.TryGetValue (target, out targetRecord);
		if (targetRecord == null) 
		{
			targetRecord = new TargetRecord ();
			m_targetRecords.Add (target, targetRecord);
		}

		// The counter wraps once it passes 10, so ground offsets cycle through at most eleven
		// steps per target.
		if (targetRecord.counter > 10) {
			targetRecord.counter = 0;
		}

		float targetExtentsX;
		float targetToAttackerAngle;

		Bounds targetBounds = target.GetAttackBounds ();
		Vector2 targetPos = targetBounds.center;
		targetExtentsX = targetBounds.extents.x;

		Vector2 targetToAttacker = (Vector2)fromPosition - targetPos;
		targetToAttackerAngle = Mathf.Atan2 (targetToAttacker.y, targetToAttacker.x);

		// Even counters go left and odd ones right, so attackers alternate sides: counter 0 gives
		// left with count 1, and counter 1 gives right with count 2.
		if (Util.IsEven(targetRecord.counter)) {
			side = Side.LEFT;
		} else {
			side = Side.RIGHT;
		}
		++targetRecord.counter;

		// The counter has already been incremented and serves as the step count, so even the first
		// attacker gets a nonzero offset.
		destinationPosition = CalculatePosition (source, targetPos, targetExtentsX, targetToAttackerAngle, side, targetRecord.counter, range);

		return destinationPosition;
	}

	private static bool IsPositionAvailable(TargetRecord targetRecord, Vector2 possiblePosition) {
		bool isAvailable = true;
		float checkThreshold = GlobalVars.TROOP_SPREAD*GlobalVars.TROOP_SPREAD;

		foreach (Vector2 position in targetRecord.m_takenPositions) {
			if ((position - possiblePosition).SqrMagnitude () <= checkThreshold) {
				isAvailable = false;
				break;
			}
		}

		return isAvailable;
	}

	private static Vector2 CalculatePosition(
		EntityController source,
		Vector2 targetPos,
		float targetExtentsX,
		float targetToAttackerAngle,
		Side side,
		int count,
		float range)
	{
		Vector2 possiblePosition;
		float attackRange = range;

		// Random jitter of up to a fifth of the spread arc, about 12 degrees each way, drawn from
		// the battle random helper.
		float delta = Util.RandomFloatBetweenForBattle (-SPREAD_MAX_DELTA*0.2f, SPREAD_MAX_DELTA*0.2f);
		float angle;

		Vector3 attackerPosition = source.isobody.position;

		// A longer range makes the steps finer; sources with box.x above 1 get coarser steps.
		float offsetChange = 40.0f * (2.0f + range);

		if (source.isobody.box.x > 1.0f) {
			offsetChange /= source.isobody.box.x;
		}

		// For example, range 1 gives an offsetChange of 120, so count 3 gives 3/120*pi = pi/40
		// radians; the modulo then keeps the offset below pi/3.
		float offset = (count / offsetChange)*Mathf.PI;//This value should step in radians through the spread which is PI / 3

		offset = offset%SPREAD_MAX_DELTA;

		// Left subtracts the offset from the angle toward the attacker and right adds it; both add
		// the same jitter.
		if (side == Side.LEFT) {
			angle = targetToAttackerAngle - offset + delta;
		} else {
			angle = targetToAttackerAngle + offset + delta;
		}

		float targetToAttackerCos = Mathf.Cos (targetToAttackerAngle);
		float targetToAttackerSin = Mathf.Sin (targetToAttackerAngle);

		float spreadCos = Mathf.Cos(angle);
		float spreadSin = Mathf.Sin(angle);

		float spreadToTargetMagnitude = targetExtentsX;

		// A ranged unit already within range of the target's edge keeps its offset along the
		// dominant axis and is moved onto the new angle. Otherwise, and for every melee unit, the
		// point is placed attack range beyond the target's half width.
		if (source.IsRangedUnit ()) {

			float attackerTargetDistance;
			float edgeDistance;

			edgeDistance = Util.GetDistanceFromObjectBoundry(targetExtentsX, targetPos, attackerPosition);

			attackerTargetDistance = Vector3.Distance(targetPos, attackerPosition);

			// length is the attacker's x or y offset from the target, whichever axis dominates the
			// direction to the attacker; it is then rescaled onto the spread direction.
			if (edgeDistance < attackRange) {
				float length;

				if (Mathf.Abs(targetToAttackerCos) > Mathf.Abs(targetToAttackerSin)) {
					length = attackerTargetDistance * targetToAttackerCos;
				} else {
					length = attackerTargetDistance * targetToAttackerSin;
				}

				// Dividing by whichever of cos and sin is larger keeps the divisor at least about
				// 0.707 in size, so it never nears zero. The two may differ in sign near a
				// diagonal, so the magnitude is taken as a distance.
				if (Mathf.Abs (spreadCos) > Mathf.Abs (spreadSin)) {
					spreadToTargetMagnitude = Mathf.Abs(length / spreadCos);
				} else {
					spreadToTargetMagnitude = Mathf.Abs(length / spreadSin);
				}
			} else {
				// Dividing the half width by the larger of cos and sin stretches it near
				// diagonals, e.g. an extents.x of 1 at 45 degrees gives about 1.41.
				if (Mathf.Abs (spreadCos) > Mathf.Abs (spreadSin)) {
					spreadToTargetMagnitude = attackRange + Mathf.Abs(targetExtentsX / spreadCos);
				} else {
					spreadToTargetMagnitude = attackRange + Mathf.Abs(targetExtentsX / spreadSin);
				}
			}
		} else {
			if (Mathf.Abs (spreadCos) > Mathf.Abs (spreadSin)) {
				spreadToTargetMagnitude = attackRange + Mathf.Abs(targetExtentsX / spreadCos);
			} else {
				spreadToTargetMagnitude = attackRange + Mathf.Abs(targetExtentsX / spreadSin);
			}
		}

		// The point lies at that distance from the target center along the spread angle.
		possiblePosition = spreadToTargetMagnitude * new Vector2 (spreadCos, spreadSin) + targetPos;

		return possiblePosition;
	}

	/// <summary>
	/// Works like RequestPosition, but the counter steps the angle by a fixed amount and the
	/// distance is exactly range.
	/// </summary>
	public static Vector2 RequestPositionAirHover(EntityController source, EntityController target, Vector3 fromPosition, float range)
	{
		return GetTroopSpreadPositionAirHover (source, target, Side.RIGHT, 0, fromPosition, range);
	}

	private static Vector2 GetTroopSpreadPositionAirHover(EntityController source,
		EntityController target,
		Side side,
		int count,
		Vector3 fromPosition,
		float range)
	{
		Vector2 destinationPosition;

		TargetRecord targetRecord;
		m_targetRecords.TryGetValue (target, out targetRecord);
		if (targetRecord == null) 
		{
			targetRecord = new TargetRecord ();
			m_targetRecords.Add (target, targetRecord);
		}

		// Wraps once the counter passes 20, giving counts 1 to 21 before each reset.
		if (targetRecord.counter > NUM_AIRHOVER_PLACEMENTS) {
			targetRecord.counter = 0;
		}

		Bounds targetBounds = target.GetAttackBounds ();
		Vector2 targetPos = targetBounds.center;

		Vector2 targetToAttacker = (Vector2)fromPosition - targetPos;
		float targetToAttackerAngle = Mathf.Atan2 (targetToAttacker.y, targetToAttacker.x);

		if (Util.IsEven(targetRecord.counter)) {
			side = Side.LEFT;
		} else {
			side = Side.RIGHT;
		}
		++targetRecord.counter;

		destinationPosition = CalculatePositionAirHover (source, targetPos, targetToAttackerAngle, side, targetRecord.counter, range);

		return destinationPosition;
	}

	private static Vector2 CalculatePositionAirHover(
		EntityController source,
		Vector2 targetPos,
		float targetToAttackerAngle,
		Side side,
		int count,
		float range)
	{
		Vector2 possiblePosition;

		// For example, count 3 gives 3*pi/32. With sides alternating, the spots land on both sides
		// of the attacker's direction and move further out with each step.
		float radiansFromTargetsRightSide = count * AIRHOVER_RADIANS_SPACING;
		float angle;

		if (side == Side.LEFT) {
			angle = targetToAttackerAngle - radiansFromTargetsRightSide;
		} else {
			angle = targetToAttackerAngle + radiansFromTargetsRightSide;
		}

		float spreadCos = Mathf.Cos(angle);
		float spreadSin = Mathf.Sin(angle);

		possiblePosition = targetPos + range * new Vector2 (spreadCos, spreadSin);

		return possiblePosition;
	}

	/// <summary>
	/// Drops the whole record, so the next request for this target starts again from counter zero.
	/// </summary>
	public static void FreeTarget(EntityController target) {
		if (m_targetRecords.ContainsKey (target))
		{
			m_targetRecords.Remove (target);
		}
	}
}
