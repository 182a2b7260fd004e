namespace View
{
    /// <summary>
    /// Erros gerais de sistema.
    /// </summary>
    public class FatalException : briviVexException
    {
        /// <summary>
        /// Adds no members of its own; catch blocks tell system failures from rule or validation
        /// errors only by this type.
        /// </summary>
        public FatalException(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// Message and title pass to the base unchanged, in that order.
        /// </summary>
        public FatalException(string errorMessage, string errorTitle) : base(errorMessage, errorTitle)
        {
        }
    }

    /// <summary>
    /// Erro de validação de regra de negócio. Permite mensagens amigáveis ao usuário.
    /// </summary>
    public class RegraNegocioException : briviVexException
    {
        /// <summary>
        /// Same shape as FatalException; only the type sets rule violations apart.
        /// </summary>
        public RegraNegocioException(string errorMessage) : base(errorMessage)
        {
        }

        public RegraNegocioException(string errorMessage, string errorTitle) : base(errorMessage, errorTitle)
        {
        }
    }

    /// <summary>
    /// Erro de validação de dados. Permite mensagens amigáveis ao usuário.
    /// </summary>
    public class ValidacaoException : briviVexException
    {
        public ValidacaoException(string errorMessage) : base(errorMessage)
        {
        }

        public ValidacaoException(string errorMessage, string errorTitle) : base(errorMessage, errorTitle)
        {
        }
    }
}
