namespace PelneVex;

/// <summary>Вкладки главного экрана курьера.</summary>
public enum CourierHomeTab
{
    Orders = 0,
    Map = 1,
    Shift = 2,
    Settings = 3,
}
