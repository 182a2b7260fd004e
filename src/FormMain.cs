/*
 * Runs an installer screen. The user types a company name, and the activity checks internet access
 * and the remote ASMX service, then asks the service for that company's configuration. It stores
 * the returned server URL in shared preferences and then streams an APK into a storage folder
 * chosen by Android version, reporting progress as it goes. Every server call goes through the
 * single ServicoAux proxy held in ws. Its base URL starts from briviVexServer and can be replaced
 * or tested from the options menu. OnCreate must run before any click handler, because it builds
 * ws.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using System.Threading.Tasks;
using Android.Widget;
using System.Net;
using System.Web.Services;
using System.Xml.Serialization;
using Plugin.CurrentActivity;
using System.IO;
using Util;
using View.SyncDBAux;
using Android.Net.Wifi;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using View.Core.Util;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;

namespace View
{
    [Activity(Label = "briviVex Instalador",
           Icon = "@drawable/vendas",
           ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class FormMain : Activity
    {
        private Button btnConfirmar;
        private Button btnSair;
        private TextView txtEmpresa;
        /// <summary>
        /// Download size in KB, taken from Content-Length. It is static, so it is shared by every
        /// instance and overwritten on each download.
        /// </summary>
        private static int tamanhoKB;
        /// <summary>
        /// Last folder chosen by GetCaminhoMem. It is static and kept between calls, so a failed
        /// directory creation leaves the previous value, which is null on the first call.
        /// </summary>
        private static string CaminhoMem;
        private ServicoAux ws;
        /// <summary>
        /// Request code passed to RequestPermissions and matched in OnRequestPermissionsResult to
        /// recognise this request.
        /// </summary>
        private const int COD_CALLBACK = 128;

        /// <summary>
        /// Base server URL. ServicoAux appends the ASMX path to it, and the options dialog can
        /// replace it at run time.
        /// </summary>
        private string briviVexServer = "https://servicos.instalador.example";

        /// <summary>
        /// Requested as one batch. OnRequestPermissionsResult relies on this order: indices 6, 7
        /// and 8 are INSTALL_PACKAGES, REQUEST_INSTALL_PACKAGES and MODIFY_PHONE_STATE, whose
        /// denial is tolerated.
        /// </summary>
        private string[] Permissions =
        {
            "android.permission.WRITE_EXTERNAL_STORAGE",
            "android.permission.READ_EXTERNAL_STORAGE",
            "android.permission.ACCESS_NETWORK_STATE",
            "android.permission.ACCESS_WIFI_STATE",
            "android.permission.CHANGE_NETWORK_STATE",
            "android.permission.CHANGE_WIFI_STATE",
            "android.permission.INSTALL_PACKAGES",
            "android.permission.REQUEST_INSTALL_PACKAGES",
            "android.permission.MODIFY_PHONE_STATE",
            "android.permission.INTERNET",
            "android.permission.WAKE_LOCK",
            "android.permission.RECEIVE_BOOT_COMPLETED",
            "android.permission.DELETE_PACKAGES"
        };

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Runtime permissions exist only from API 23 (M). The check looks at the two storage
            // permissions only, but when either is missing the whole list is requested.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {

                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted || ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(this, Permissions, COD_CALLBACK);
                }
            }
            CrossCurrentActivity.Current.Init(this, bundle);
            // Adds a handler to the static ServicePointManager that accepts a server certificate
            // only when validation reported no SSL policy errors. Because the manager is static,
            // the handler applies to HTTPS requests across the process.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, errors) => errors == SslPolicyErrors.None;

            SetContentView(Resource.Layout.Main);

            // Views can only be found after SetContentView, and the Click handlers below need
            // these fields to be non-null.
            inicializarComponentes();
            btnConfirmar.Click += BtnConfirmar_Click;
            btnSair.Click += BtnSair_Click;
            // Built with the default server. The options dialog can later retarget it through
            // changeUrl.
            ws = new ServicoAux(briviVexServer);
        }

        private void inicializarComponentes()
        {
            btnConfirmar = FindViewById<Button>(Resource.Id.btnConfirmar);
            btnSair = FindViewById<Button>(Resource.Id.btnSair);
            txtEmpresa = FindViewById<TextView>(Resource.Id.txtEmpresa);


        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Dialog dialog;
            if (item.ItemId == Resource.Id.menuConfirmarUrlServidor)
            {
                dialog = new Dialog(this);
                dialog.SetContentView(Resource.Layout.conexao_edit);
                dialog.SetTitle("Servidor briviVex");

                Button btnConf = (Button)dialog.FindViewById(Resource.Id.btnConf);
                Button test = (Button)dialog.FindViewById(Resource.Id.btnTest);
                EditText txtServidor = (EditText)dialog.FindViewById(Resource.Id.txtServidor);
                txtServidor.Text = briviVexServer;

                // Saving updates both the stored base URL and the live proxy, so later calls from
                // BtnConfirmar_Click use the new server.
                btnConf.Click += (a, d) =>
                {
                    briviVexServer = txtServidor.Text;
                    ws.changeUrl(txtServidor.Text);
                    dialog.Dismiss();

                };

                // Probes the typed URL through AtivoTeste, which restores the proxy's previous URL
                // afterwards, so testing never changes the configured server. This runs on the UI
                // thread and can block for up to the 15 s timeout.
                test.Click += (a, d) =>
                {
                    if (!ws.AtivoTeste(txtServidor.Text))
                    {
                        new AlertDialog.Builder(this)
                               .SetTitle("Instalador briviVex")
                               .SetMessage("Servidor inacessível!")
                               .SetNeutralButton("OK", (e, i) => { })
                               .SetIcon(Resource.Drawable.close)
                               .Show();
                        return;
                    }
                    new AlertDialog.Builder(this)
                               .SetTitle("Instalador briviVex")
                               .SetMessage("Conexão estabelecida com sucesso!")
                               .SetNeutralButton("OK", (e, i) => { })
                               .SetIcon(Resource.Drawable.mais)
                               .Show();
                };
                dialog.Show();
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Runs the full install flow: internet check, server check, company lookup, preference
        /// save, then download. All of it runs inside ExecUtil.TryMessageBusy with the given busy
        /// message.
        /// </summary>
        private async void BtnConfirmar_Click(object sender, EventArgs e)
        {
            await ExecUtil.TryMessageBusy(async () =>
            {
                string empresaInf = "";
                if (!await ConnectionUtil.IsConnected(false))
                {
                    Util.MsgUtil.Erro("Não há conexão com a internet", "Erro de conexão");
                }
                else
                {
                    // Network calls run on a thread-pool thread via Task.Run. When the server does
                    // not answer, a briviVexException carrying its own title leaves this lambda.
                    await Task.Run(() =>
                    {
                        if (!ws.Ativo())
                        {
                            throw new briviVexException("Servidor inacessível!", "Instalador briviVex");
                        }
                        else
                        {
                            MsgUtil.SetProgressMsg("Buscando versão da empresa no servidor...", -1);
                            empresaInf = ws.GetVersaoApk(txtEmpresa.Text);
                        }
                    });

                    // The service reply is read as 'version;serverUrl'. For example, 'v2;srv'
                    // gives versaoApk 'v2' and urlServidor 'srv'. A reply with no semicolon makes
                    // index [1] throw.
                    string versaoApk = empresaInf.Split(';')[0];
                    string urlServidor = empresaInf.Split(';')[1];

                    // An empty version means the company name was not found, so nothing is saved
                    // or downloaded.
                    if (!versaoApk.Equals(""))
                    {
                        // WEBSERVICE and ESIGMAINSTALL are written before the download starts, and
                        // Commit writes them synchronously.
                        var prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext).Edit();
                        prefs.PutString("WEBSERVICE", urlServidor);
                        prefs.PutBoolean("ESIGMAINSTALL", true);
                        prefs.Commit();
                        await DownloadApk(versaoApk);
                    }
                    else
                    {
                        Util.MsgUtil.Erro("O nome da empresa informado não foi encontrado na nossa base de dados.", "Instalador briviVex");
                    }
                }
                // Gives the async lambda a final await on every path, including the no-connection
                // branch.
                await Task.CompletedTask;
            }, "Verificando estado do servidor...");
        }

        private void BtnSair_Click(object sender, EventArgs e)
        {
            try
            {
                // Ends the whole process immediately rather than finishing only this activity.
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Util.MsgUtil.Erro(ex.Message, "Instalador briviVex");
                });
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Streams the APK to VendasInstall.apk in the folder from GetCaminhoMem, replacing any
        /// earlier copy through FileMode.Create. It updates the busy message with MB and percentage
        /// as chunks arrive.
        /// </summary>
        private async Task DownloadApk(string versaoApk)
        {
            await ExecUtil.TryMessageBusy(async () =>
            {
                await Task.Run(() =>
                {
                    using (WebClient client = new WebClient())
                    {
                        
                        // The URL comes from the URLDOWNLOAD preference and falls back to the
                        // built-in address when that key is absent. BtnConfirmar_Click does not
                        // write this key.
                        System.Uri url = new System.Uri(PreferenceManager.GetDefaultSharedPreferences(ApplicationContext).GetString("URLDOWNLOAD", "https://downloads.instalador.example/downloads/apk/VendasInstall.apk"));

                        using (Stream stream = client.OpenRead(url))
                        {
                            // Size is converted from bytes to KB with rounding. For example, a
                            // Content-Length of 10,485,760 gives 10240 KB, and totalMB becomes
                            // 10.00.
                            tamanhoKB = (int)Math.Round(Convert.ToInt64(client.ResponseHeaders["Content-Length"]) / 1024d);
                            string path = Path.Combine(GetCaminhoMem(), "VendasInstall.apk");
                            using (Stream arquivo = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                int lidos = 0;
                                // Each Read asks for up to 10,000,000 bytes, so the buffer is
                                // about 10 MB.
                                long tamanho = 10000000;
                                long totalBaixado = 0;
                                var totalMB = tamanhoKB / 1024f;
                                byte[] buffer = new byte[tamanho];
                                int lastProgress = 0;

                                while ((lidos = stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    arquivo.Write(buffer, 0, lidos);
                                    totalBaixado += lidos;

                                    double baixadoMB = totalBaixado / 1024f / 1024f;
                                    // Percentage is KB received over total KB, rounded up. For
                                    // example, 5,242,880 bytes of a 10240 KB file gives 5120 /
                                    // 10240 * 100 = 50.
                                    int progress = (int)Math.Ceiling(Convert.ToInt32(Math.Round(totalBaixado / 1024d)) / (float)tamanhoKB * 100);
                                    // Pushes a message only when the percentage changes, or while
                                    // it is still 0, so many small chunks do not repeat identical
                                    // updates.
                                    if (lastProgress == 0 || progress != lastProgress)
                                    {
                                        MsgUtil.SetProgressMsg($"Baixando o aplicativo...\n{baixadoMB.ToString("F2")} de {totalMB.ToString("F2")} MB ({progress}%)", progress);
                                        lastProgress = progress;
                                    }
                                }
                                arquivo.Close();
                            }
                            stream.Close();
                        }
                    }
                });
            }, "Iniciando download...");
        }

        /// <summary>
        /// Handles only the COD_CALLBACK request; any other code goes to the base class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {


            if (requestCode == COD_CALLBACK)
            {
                for (int i = 0; i < grantResults.Length - 1; i++)
                {
                    // A denied permission outside indices 6 to 8 shows a non-cancelable dialog
                    // whose buttons either request the whole list again or close the activity. The
                    // return stops at the first such denial, so only one dialog appears.
                    if (grantResults[i] != Android.Content.PM.Permission.Granted && i != 6 && i != 7 && i != 8)
                    {
                        new AlertDialog.Builder(this)
                        .SetTitle("Permissões")
                        .SetMessage("É necessario dar permissões para poder continuar usando o aplicativo.")
                        .SetPositiveButton("OK", (a, d) =>
                        {
                            ActivityCompat.RequestPermissions(this, Permissions, COD_CALLBACK);
                        })
                        .SetNegativeButton("Fechar", (a, d) =>
                        {
                            Finish();
                        })
                        .SetIcon(Resource.Drawable.close)
                        .SetCancelable(false)
                        .Show();
                        return;
                    }
                }

            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
        /// <summary>
        /// Chooses the download folder by Android version and stores it in CaminhoMem. R and later
        /// use the app-specific external files folder, Q uses the public Downloads folder, and
        /// older versions use a brivivexInstall folder created under the external storage root.
        /// </summary>
        private string GetCaminhoMem()
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.R)
            {
                CaminhoMem = Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
            }
            else if (Android.OS.Build.VERSION.SdkInt == Android.OS.BuildVersionCodes.Q)
            {
                CaminhoMem = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString();
            }
            else
            {
                var resultado = false;
                var caminhoMemExterno = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.ToString(), "brivivexInstall");
                try
                {
                    System.IO.Directory.CreateDirectory(caminhoMemExterno);
                    resultado = true;
                    CaminhoMem = caminhoMemExterno;
                }
                catch (Exception ex)
                {
                    // If creating the folder under the reported storage root throws, the same
                    // folder name is tried under a fixed sdcard path.
                    caminhoMemExterno = "/mnt/sdcard/brivivexInstall";
                    Console.WriteLine(ex.StackTrace);
                    Console.WriteLine(ex.Message);
                }

                if (!resultado)
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(caminhoMemExterno);
                        resultado = true;
                        CaminhoMem = caminhoMemExterno;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.StackTrace);
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            return CaminhoMem;
        }
    }
    /// <summary>
    /// Wraps the DBSyncAuxService proxy. It turns a base server URL into the ASMX endpoint by
    /// appending /android/android.asmx, and its availability checks return false instead of
    /// throwing.
    /// </summary>
    internal class ServicoAux
    {
        DBSyncAuxService ws;

        public ServicoAux()
        {
            ws = new DBSyncAuxService();
            ws.Url = "";
        }
        public ServicoAux(string url) 
        {
            ws = new DBSyncAuxService();
            ws.Url = url + "/android/android.asmx";
        }

        public void changeUrl(string url)
        {
            ws.Url = url + "/android/android.asmx";
        }
        public bool Ativo()
        {
            // The caller's timeout is saved and put back on both the success and exception paths,
            // so the 15 s limit applies only to this probe. Any exception counts as the server
            // being unavailable.
            int timeout = ws.Timeout;
            try
            {
                ws.Timeout = 15000;//15s ate definir
                bool ativo = ws.Ativo();
                ws.Timeout = timeout;
                return ativo;
            }
            catch (Exception)
            {
            }
            ws.Timeout = timeout;
            return false;
        }
        public bool AtivoTeste(string url)
        {
            int timeout = ws.Timeout;
            // Url is swapped for the probe and restored on every path, leaving the configured
            // endpoint unchanged.
            string antiga = ws.Url;
            ws.Url = url + "/android/android.asmx";
            try
            {
                ws.Timeout = 15000;//15s ate definir
                bool ativo = ws.Ativo();
                ws.Timeout = timeout;
                ws.Url = antiga;
                return ativo;
            }
            catch (Exception)
            {
            }
            ws.Url = antiga;
            ws.Timeout = timeout;
            return false;
        }
        /// <summary>
        /// Turns Wi-Fi off and on, then blocks the calling thread for 10 seconds.
        /// </summary>
        private void ReiniciarWIFI(WifiManager wifi)
        {
            wifi.SetWifiEnabled(false);
            wifi.SetWifiEnabled(true);
            System.Threading.Thread.Sleep(10000);
        }
        /// <summary>
        /// Passes the company name to GetConfigCliente and returns its raw reply, which
        /// BtnConfirmar_Click splits on ';'.
        /// </summary>
        public string GetVersaoApk(string cliente)
        {
            return ws.GetConfigCliente(cliente);
        }
    }
}
