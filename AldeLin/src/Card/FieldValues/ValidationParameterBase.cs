namespace AldeLin.Card.FieldValues
{
    /// <summary>
    /// Validációs paraméter
    /// </summary>
    public class ValidationParameterBase
    {
    }
}
