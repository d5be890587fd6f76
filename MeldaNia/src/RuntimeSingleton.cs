/*
 * A lazily created, process-wide holder of the native runtime and the services built on it. The
 * first GetInstance call gets the timer singleton. Outside the design tool, it then creates and
 * initializes the COM runtime with that timer, the application id and the current UI culture name,
 * and creates the connection (set online), sensor access and map object factory. In the design
 * tool those stay null. MapSensor is created on its first read.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MeldaNia.COM;

namespace MeldaNia
{
    public class RuntimeSingleton
    {
        
        private TimerSingleton timer;
        private IRuntime runtime;

        private static RuntimeSingleton instance = null;

        private Connection connection;
        private SensorsAccess sensors;
        private MapObjectFactory mapObjectFactory;
        private MapSensor mapSensor;

        public static RuntimeSingleton GetInstance()
        {
            if (instance == null)
            {
                instance = new RuntimeSingleton();
            }

            return instance;
        }

        private RuntimeSingleton()
        {
            timer = TimerSingleton.GetSingletonInstance();

            if (!DesignerProperties.IsInDesignTool)
            {
                runtime = (IRuntime)COMFactory.CreateInstance( COMFactory.ComClassIds.Runtime );
                try
                {
                    runtime.Init( timer, Helper.ApplicationId().ToString(), CultureInfo.CurrentUICulture.Name);
                }
                catch( Exception e)
                {
                    // The original exception is kept only as text in the message, not as
                    // InnerException.
                    throw new Exception("Runtime initialization failed with error " + e);
                }

                connection = new Connection();
                // A failed Init throws before this point, so no connection, sensors or factory are
                // created.
                connection.Online = true;

                sensors = new SensorsAccess();

                mapObjectFactory = new MapObjectFactory();
            }
            
        }

        ~RuntimeSingleton()
        {
            runtime = null;
        }

        public Connection Connection
        {
            get { return connection; }
        }

        public SensorsAccess Sensors
        {
            get { return sensors; }
        }
        public MapObjectFactory MapObjectFactory
        {
            get { return mapObjectFactory; }
        }
        public MapSensor MapSensor
        {
            get 
            {
                // Created on first access and reused afterwards.
                if (this.mapSensor == null)
                {
                    this.mapSensor = new MapSensor();
                }
                return this.mapSensor; 
            }
        }

        public void ClearMapModelCache()
        {
            runtime.clearMapModelCache();
        }

    }
}
