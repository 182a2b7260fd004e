[assembly: global::Android.Runtime.ResourceDesignerAttribute("View.Resource", IsApplication = true)]

namespace View
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int close = 2130837504;
            public const int mais = 2130837505;
            public const int vendas = 2130837506;
        }

        public partial class Id
        {
            public const int btnConf = 2130968576;
            public const int btnConfirmar = 2130968577;
            public const int btnSair = 2130968578;
            public const int btnTest = 2130968579;
            public const int menuConfirmarUrlServidor = 2130968580;
            public const int txtEmpresa = 2130968581;
            public const int txtServidor = 2130968582;
        }

        public partial class Layout
        {
            public const int conexao_edit = 2130903040;
            public const int Main = 2130903041;
        }

        public partial class Menu
        {
            public const int menu = 2131034112;
        }
    }
}
