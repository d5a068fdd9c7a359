/*
 * Builds a context wrapper whose resources resolve in a chosen language. The static factory sets
 * the locale on the configuration read from the given context's resources, then wraps either a new
 * configuration context or, on the oldest versions, the original context. The private helpers read
 * and write a configuration's locale using the same version split.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Java.Util;


using ContextWrapper = Android.Content.ContextWrapper;


namespace Nordador
{
    class LanguageContext : ContextWrapper
    {
        private Locale locale;

        public LanguageContext(Context context) : base(context)
        {
        }

        public static LanguageContext NewLanguageAwareContext(string targetLanguage, Context context)
        {
            var resources = context.Resources;
            var configuration = resources.Configuration;

            var newLocale = new Locale(targetLanguage);
            // The comparisons are strict: API 24 (N) fails this test and takes the middle branch,
            // so only later versions also replace the process-wide default LocaleList.
            if (Build.VERSION.SdkInt > BuildVersionCodes.N)
            {

                configuration.SetLocale(newLocale);
                LocaleList.Default = new LocaleList(newLocale);
                context = context.CreateConfigurationContext(configuration);

            }
            else if (Build.VERSION.SdkInt > BuildVersionCodes.JellyBeanMr1)
            {

                configuration.SetLocale(newLocale);
                context = context.CreateConfigurationContext(configuration);

            }
            else
            {
                configuration.Locale = newLocale;
                // The locale is written into the existing resources in place, so the original
                // context is the one that gets wrapped.
                resources.UpdateConfiguration(configuration, resources.DisplayMetrics);
            }

            return new LanguageContext(context);
        }

        private static Locale GetSystemLocale(Configuration config)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                // From N on, the first entry of the configuration's locale list is taken as the
                // primary locale.
                return config.Locales.Get(0);
            }

            return config.Locale;
        }

        private static void SetSystemLocale(Configuration config, Locale locale)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                config.SetLocale(locale);
                LocaleList.Default = new LocaleList(locale);
            }
            else
            {
                config.Locale = locale;
            }
        }

        void UpdateConfiguration(Configuration config, Context context)
        {

            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
            {
                context = context.CreateConfigurationContext(config);
            }
            else
            {
                context.Resources.UpdateConfiguration(config, BaseContext.Resources.DisplayMetrics);
            }

        }
    }
}
