/*
 * Runs an async action behind the shared busy dialog and shows any exception it throws as an error
 * dialog with a message and title.
 */
using System;
using System.Threading.Tasks;
using Util;

namespace View.Core.Util
{
    public static class ExecUtil
    {
        public static async Task TryMessageBusy(Func<Task> acao, string mensagem)
        {
            MsgUtil.MostrarProgresso(mensagem);
            try
            {
                await acao();
            }
            catch (briviVexException ex)
            {
                MsgUtil.Erro(ex.Message, ex.errorTitle);
            }
            catch (Exception ex)
            {
                // Other exceptions are wrapped in InesperadoException so they still get a message
                // and title.
                var inesperado = new InesperadoException(ex);
                MsgUtil.Erro(inesperado.Message, inesperado.errorTitle);
            }
            finally
            {
                // This runs after a failure too, keeping MsgUtil's busy count balanced.
                MsgUtil.FecharProgresso();
            }
        }
    }
}
