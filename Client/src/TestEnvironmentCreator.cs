/*
 * Fills the login form with a preset username and password chosen by how many same-named processes
 * are running, so each of up to four developer-mode instances gets its own account. Any other
 * count leaves the fields unchanged.
 */
using System.Windows.Forms;

namespace Client
{
    public class TestEnvironmentCreator
    {
        public static void SetupForm(LoginForm form)
        {
            // At most one pair is applied, because num holds a single value.
            var num = Base.ProcessService.GetSameNamedProcessCount();
            if (num == 1)
            {
                form.SetUserName("AAA");
                form.SetPassword("1111");
            }
            else if (num == 2)
            {
                form.SetUserName("BBB");
                form.SetPassword("2222");
            }
            if (num == 3)
            {
                form.SetUserName("CCC");
                form.SetPassword("3333");
            }
            if (num == 4)
            {
                form.SetUserName("DDD");
                form.SetPassword("4444");
            }
        }
    }
}
