namespace Renlaza.Multitenant.Interfaces
{
    /// <summary>
    /// Marca de los repositorios de consulta (se registran por convención).
    /// </summary>
    public interface IQueryRepository
    {
    }
}
