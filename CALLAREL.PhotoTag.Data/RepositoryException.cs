/*
 * Turns Entity Framework save failures into one exception type, copying each validation error as a
 * "Property:Message" string into ExceptionStrings. UnitOfWork.Save throws it for validation,
 * update and any other failure.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;

namespace CALLAREL.PhotoTag.Data
{
    public class RepositoryException : Exception
    {
        /// <summary>
        /// Each constructor starts this as an empty list, so it is not null unless reassigned.
        /// </summary>
        public List<string> ExceptionStrings { get; set; }

        public RepositoryException() : base() { this.ExceptionStrings = new List<string>(); }

        public RepositoryException(string message, DbEntityValidationException exc) : base(message, exc)
        {
            this.ExceptionStrings = new List<string>();

            foreach (var eve in exc.EntityValidationErrors)
            {
                // Entities with no validation errors add nothing, so the list can stay empty.
                if (eve.ValidationErrors.Count > 0)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        this.ExceptionStrings.Add(ve.PropertyName + ":" + ve.ErrorMessage);
                    }
                }
 
            }
        }

        public RepositoryException(string message, System.Data.Entity.Infrastructure.DbUpdateException ex)
            : base(message, ex)
        {
            this.ExceptionStrings = new List<string>();
			
            foreach (var entry in ex.Entries)
            {
            	// This asks each failed entry to validate its current values, so a database-side
            	// failure can leave no errors here.
            	var validation = entry.GetValidationResult();
            	
            	foreach (var ve in validation.ValidationErrors)
            	{
            		this.ExceptionStrings.Add(ve.PropertyName + ":" + ve.ErrorMessage);
            	}
            }
        }
        
        public RepositoryException(string message, Exception inner) : base(message, inner) { this.ExceptionStrings = new List<string>(); }
    }
}
