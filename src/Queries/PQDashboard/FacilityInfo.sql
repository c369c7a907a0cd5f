SELECT f.Name AS FacilityName, f.Voltage AS FacilityVoltage, f.UtilitySupplyVoltage,
	a.AddressLine1, a.AddressLine2, a.City, a.StateOrProvince, a.PostalCode, a.Country, c.Name AS CompanyName, c.Industry
FROM {0}Facility f
JOIN {0}Address a ON a.ID = f.AddressID
JOIN {0}Company c ON c.ID = a.CompanyID
WHERE f.ID = @facilityID
