/*
 * Static helpers for ADO.NET parameter collections, plus an abstract factory for a provider's
 * return-value parameter. BuildParameterName makes names start with the '@' token, and the lookups
 * scan a collection in order, returning the first match or null.
 */
namespace BRIMEBEX.Helpers
{
	using System;
    using System.Data;


    public abstract class DBParameterHelper : IDBParameterHelper
    {
		public abstract IDataParameter CreateReturnParameter();

		public static char ParameterToken
        {
			get
			{
				return '@';
			}
		}

        public static string BuildParameterName(string name)
        {
        
            // Indexing name[0] throws on an empty or null name; 'Id' becomes '@Id', and '@Id' is
            // returned unchanged.
            if(name[0] != ParameterToken)
            {
                return name.Insert(0, new String(ParameterToken, 1));
            }
        
            return name;
        
        }

        public static bool HasAddedReturnParam(IDataParameterCollection parameters)
        {
        
            foreach(IDataParameter param in parameters)
            {
                if(param.Direction == ParameterDirection.ReturnValue)
                {
                    return true;
                }
            }
        
            return false;
        }

    public static IDataParameter GetReturnParam(IDataParameterCollection parameters)
    {
        
      foreach(IDataParameter param in parameters)
      {
        if(param.Direction == ParameterDirection.ReturnValue)
        {
          return param;
        }
      }
        
      return null;
    }

        public static IDataParameter GetParameterByName(IDataParameterCollection parameters, string parameterName)
        {
            foreach(IDataParameter param in parameters)
            {
                // The match is exact and case-sensitive, so 'Id' will not find a parameter named
                // '@Id' by BuildParameterName.
                if(param.ParameterName == parameterName)
                {
                    return param;
                }
            }
        
            return null;
        }
    }
}
