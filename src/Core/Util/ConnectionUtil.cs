/*
 * Checks synchronously whether an active network is connected and returns the answer as an already
 * completed task, showing an error dialog when offline if asked.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Util;

namespace View.Core.Util
{
    public static class ConnectionUtil
    {
        // exibirMensagem: avisar o usuário quando não há conexão.
        public static Task<bool> IsConnected(bool exibirMensagem)
        {
            var conectividade = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            // No active network (null) counts as offline.
            bool conectado = conectividade.ActiveNetworkInfo != null && conectividade.ActiveNetworkInfo.IsConnected;
            if (!conectado && exibirMensagem) MsgUtil.Erro("Não há conexão com a internet", "Erro de conexão");
            return Task.FromResult(conectado);
        }
    }
}
