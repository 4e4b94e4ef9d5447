/*
 * Three attributes that each name a method by a string; none of them calls or checks that method.
 * ConfigGetListMethodAttribute also carries an Exactly flag, which stays false unless the second
 * constructor argument sets it.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigGetListMethodAttribute : Attribute
    {
        
        public string MethodName { get; }

        public bool Exactly { get; }


        public ConfigGetListMethodAttribute(string method, bool exactly = false)
        {
            MethodName = method;
            Exactly = exactly;
        }
    }

    public class ConfigGetDisplayValueMethodAttribute : Attribute
    {
        public string MethodName { get; }


        public ConfigGetDisplayValueMethodAttribute(string method)
        {
            MethodName = method;
        }

    }

    public class ConfigGetIgnoreConfigMethodAttribute : Attribute
    {
        public string MethodName { get; }


        public ConfigGetIgnoreConfigMethodAttribute(string methd)
        {
            MethodName = methd;
        }

    }
}
