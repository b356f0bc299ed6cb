namespace Renlaza.Common.Util
{
    /// <summary>
    /// Validación de peticiones con sus atributos de validación.
    /// </summary>
    public static class ValidatorExtensions
    {
        /// <summary>
        /// Valida el objeto; un valor inválido lanza <see cref="System.ArgumentException"/>.
        /// </summary>
        public static void Validate(this object value)
        {
            Validator.Validate(value);
        }
    }
}
