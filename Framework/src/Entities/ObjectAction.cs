namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Acción solicitada sobre un elemento de una lista.
    /// </summary>
    public enum ObjectAction
    {
        None = 0,
        Add = 1,
        Insert = 2,
        Update = 3,
        Remove = 4,
        Delete = 5
    }
}
