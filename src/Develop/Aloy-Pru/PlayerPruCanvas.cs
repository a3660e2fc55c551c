/*
 * Groups Pru's UI references, which PlayerPru and its states read.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPruCanvas : MonoBehaviour
{
  [SerializeField] internal HealthBar healthBar;
  [SerializeField] internal UIPruStamina staminaBar;
  [SerializeField] internal GameObject fxStaminaCircle;
  [SerializeField] internal UIAnimated swapIcon;
}
