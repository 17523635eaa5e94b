using UnityEngine;

public enum CheckerColor
{
    White,
    Black
}

/// <summary>A checker image of the flat board; its colour picks the 3D model's materials.</summary>
public class Checker : MonoBehaviour
{
    public CheckerColor checkerColor;
}
