/*
 * Plugs this plugin's Unity container and a plain Type.GetType lookup into the shared view-model
 * markup extension.
 */
using Unity;
using Dranetia.Phoenix.Common.ViewModel;
using System;

namespace Dranetia.AccessControlVxPlugin.ViewModel
{
    public class ViewModelMarkupExtension : Phoenix.Common.ViewModel.ViewModelMarkupExtension
    {
        protected override Type GetTypeByName(string viewModelName)
        {
            // Type.GetType needs a namespace-qualified name, and an assembly-qualified one for
            // types outside this assembly and mscorlib.
            return Type.GetType(viewModelName);
        }

        public override IUnityContainer Container => ViewModelLocator.Container;
    }
}
