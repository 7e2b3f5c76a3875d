/*
 * Application context whose MainForm can be replaced at runtime. SwitchForm builds the new form on
 * the current form's UI thread and makes it MainForm before closing the old one. Because
 * ApplicationContext ends the message loop only when the form stored in MainForm closes, this
 * order keeps the application running; CloseDown closes MainForm and so ends it. Forms reach the
 * context through the static Instance.
 */
using System;
using System.Windows.Forms;

namespace Client
{
    public class DefaultApplicationContext : ApplicationContext
    {
        public static DefaultApplicationContext Instance;

        public static DefaultApplicationContext Create<T>() where T : Form, new()
        {
            return new DefaultApplicationContext(typeof(T));
        }

        public DefaultApplicationContext(Type initialForm)
        {
            this.MainForm = (Form)Activator.CreateInstance(initialForm);
        }

        public void SwitchForm<FormType>() where FormType : Form, new()
        {
            SwitchForm(typeof(FormType));
        }

        public void SwitchForm(Type type)
        {
            // Nothing happens if the current form already has the requested type or a subtype of
            // it; for example, SwitchForm<LoginForm> while a LoginForm is shown does nothing.
            if (this.MainForm != null && !type.IsAssignableFrom(this.MainForm.GetType()))
            {
                ControlChanger.Change(this.MainForm, c =>
                {
                    Form prevForm = MainForm;
                    Form nextForm = (Form)Activator.CreateInstance(type);

                    this.MainForm = nextForm;
                    prevForm.Close();

                    this.MainForm.Show();
                });
            }
        }

        public void CloseDown()
        {
            if (this.MainForm != null)
            {
                this.MainForm.Close();
            }
        }

        protected override void OnMainFormClosed(object sender, EventArgs e)
        {
            base.OnMainFormClosed(sender, e);
        }
    }
}
