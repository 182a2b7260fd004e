/*
 * Shows alert and progress dialogs on the current activity, running every dialog change through
 * that activity's UI thread. MostrarProgresso and FecharProgresso share one dialog and one
 * counter, so each show must be paired with exactly one close.
 */
using System;
using Android.App;
using Plugin.CurrentActivity;

namespace Util
{
    public static class MsgUtil
    {
        private static ProgressDialog dialogoProgresso;
        /// <summary>
        /// Count of open progress requests, touched only inside UI-thread actions.
        /// </summary>
        private static int ocupado;

        private static void NaTela(Action acao) => CrossCurrentActivity.Current.Activity.RunOnUiThread(acao);

        public static void Erro(string mensagem, string titulo)
        {
            NaTela(() => new AlertDialog.Builder(CrossCurrentActivity.Current.Activity)
                .SetTitle(titulo)
                .SetMessage(mensagem)
                .SetNeutralButton("OK", (s, e) => { })
                .SetIcon(View.Resource.Drawable.close)
                .Show());
        }

        // O diálogo de espera fica aberto até terminar a última tarefa que o pediu.
        public static void MostrarProgresso(string mensagem)
        {
            NaTela(() =>
            {
                // Example: nested calls take it from 0 to 1, which creates and shows the dialog,
                // then from 1 to 2, which only replaces the message.
                if (ocupado++ == 0)
                {
                    dialogoProgresso = new ProgressDialog(CrossCurrentActivity.Current.Activity);
                    dialogoProgresso.Show();
                }
                dialogoProgresso.SetMessage(mensagem);
            });
        }

        public static void FecharProgresso()
        {
            NaTela(() =>
            {
                // From 2, the first close leaves 1 and the dialog stays up; the dialog is
                // dismissed only when the count reaches 0.
                if (--ocupado == 0)
                {
                    dialogoProgresso.Dismiss();
                }
            });
        }

        // progresso: o percentual, ou -1 enquanto não se sabe.
        public static void SetProgressMsg(string mensagem, int progresso)
        {
            NaTela(() =>
            {
                dialogoProgresso.Indeterminate = progresso == -1;
                dialogoProgresso.Progress = progresso;
                dialogoProgresso.SetMessage(mensagem);
            });
        }
    }
}
