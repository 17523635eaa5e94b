using UnityEngine;
using UnityEngine.UI;

/// <summary>The backgammon game's dice: a roll draws two values and shows their faces.</summary>
public class GameController : MonoBehaviour
{
    public static GameController Instance { get; private set; }

    [SerializeField] private Image dice1Image;
    [SerializeField] private Image dice2Image;

    /// <summary>One more for every roll, so a repeat of the same values still reads as a new throw.</summary>
    public int DiceRollSerial { get; private set; }
    public int CurrentDie1 { get; private set; }
    public int CurrentDie2 { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void RollDice()
    {
        CurrentDie1 = Random.Range(1, 7);
        CurrentDie2 = Random.Range(1, 7);
        DiceRollSerial++;
        // The face sprites are named after their value, which the 3D view reads back.
        dice1Image.sprite = Resources.Load<Sprite>("Dice/" + CurrentDie1);
        dice2Image.sprite = Resources.Load<Sprite>("Dice/" + CurrentDie2);
    }
}
