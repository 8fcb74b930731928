/*
 * Stores one service object per type and looks services up through IServiceProvider.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.MapView3D
{
    public class ServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();
        
        /// <summary>
        /// サービスを追加する
        /// </summary>
        public void AddService<T>(T service) {
            // The key is the compile-time type T. Adding the same T twice makes Dictionary.Add
            // throw.
            services.Add(typeof(T), service);
        }

        #region IServiceProvider メンバー

        /// <summary>
        /// サービスの取得
        /// </summary>
        public object GetService(Type serviceType) {
            object result;
            // For an unregistered type, TryGetValue leaves result null.
            services.TryGetValue(serviceType, out result);
            return result;
        }

        #endregion
    }
}
