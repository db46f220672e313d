/*
 * Registers the service with Windows at install time, running it as LocalSystem with automatic
 * start under a default name. Install and uninstall parameters named ServiceName and DisplayName
 * can replace that name, so several copies can be installed side by side.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.Collections;
using System.ServiceProcess;

namespace SiLAServiceProviderService
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller SiLAServiceProviderProcessInstaller;
        private System.ServiceProcess.ServiceInstaller SiLAServiceProviderServiceInstaller;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The LocalSystem account needs no user name or password, so both are left null.
        /// </summary>
        private void InitializeComponent()
        {
            this.SiLAServiceProviderProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.SiLAServiceProviderServiceInstaller = new System.ServiceProcess.ServiceInstaller();

            // 
            // SiLAServiceProviderProcessInstaller
            // 
            this.SiLAServiceProviderProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.SiLAServiceProviderProcessInstaller.Password = null;
            this.SiLAServiceProviderProcessInstaller.Username = null;

            // 
            // SiLAServiceProviderServiceInstaller
            // 
            this.SiLAServiceProviderServiceInstaller.Description = "Quasavel SiLA Service Provider";
            this.SiLAServiceProviderServiceInstaller.DisplayName = "Quasavel SiLA Service Provider";
            this.SiLAServiceProviderServiceInstaller.ServiceName = "Quasavel SiLA Service Provider Service";
            this.SiLAServiceProviderServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.SiLAServiceProviderProcessInstaller,
                this.SiLAServiceProviderServiceInstaller});
        }

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // Runs before install and before uninstall, so an uninstall given the same ServiceName
            // parameter removes the copy that was installed under it.
            SetServiceName();
            base.OnBeforeInstall(savedState);
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            SetServiceName();
            base.OnBeforeUninstall(savedState);
        }

        private void SetServiceName()
        {
            // With no context or parameters the defaults from InitializeComponent stay in place;
            // each parameter overrides only its own value.
            if (this.Context == null)
            {
                return;
            }

            if (this.Context.Parameters == null)
            {
                return;
            }

            if (this.Context.Parameters.ContainsKey("ServiceName"))
            {
                this.SiLAServiceProviderServiceInstaller.ServiceName = this.Context.Parameters["ServiceName"];
            }

            if (this.Context.Parameters.ContainsKey("DisplayName"))
            {
                this.SiLAServiceProviderServiceInstaller.DisplayName = this.Context.Parameters["DisplayName"];
            }
        }
    }
}
