namespace PelneVex.Ui;

/// <summary>Вид кнопки курьерского интерфейса.</summary>
public enum ButtonKind
{
    Normal = 0,
    Primary = 1,
    Danger = 2,
}
