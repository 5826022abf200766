namespace ValnoZa.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager? resourceMan;

        private static global::System.Globalization.CultureInfo? resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("ValnoZa.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo? Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static byte[] ecdsa_sha2_nistp256_enc
        {
            get
            {
                return (byte[])ResourceManager.GetObject("ecdsa-sha2-nistp256-enc", resourceCulture)!;
            }
        }

        internal static byte[] ecdsa_sha2_nistp384_enc
        {
            get
            {
                return (byte[])ResourceManager.GetObject("ecdsa-sha2-nistp384-enc", resourceCulture)!;
            }
        }

        internal static byte[] ecdsa_sha2_nistp521_enc
        {
            get
            {
                return (byte[])ResourceManager.GetObject("ecdsa-sha2-nistp521-enc", resourceCulture)!;
            }
        }

        internal static byte[] rsa_sha2_512_enc
        {
            get
            {
                return (byte[])ResourceManager.GetObject("rsa-sha2-512-enc", resourceCulture)!;
            }
        }
    }
}
