/*
 * Adds no behaviour of its own; all EnemyPattern hooks remain no-ops.
 */
using UnityEngine;

public class AttackPattern : EnemyPattern
{

}
