SELECT DISTINCT f.Name AS Facility, ar.Name AS Area, e.Title AS SectionTitle, e.Rank AS SectionRank,
	c.Model AS ComponentModel, c.Manufacturer, c.Series, c.ComponentType
FROM {0}Facility f
JOIN {0}FacilityAudit fa ON fa.FacilityID = f.ID
JOIN {0}Equipment e ON e.FacilityAuditID = fa.ID
LEFT JOIN {0}AreaEquipment ae ON ae.EquipmentID = e.ID
LEFT JOIN {0}Area ar ON ar.ID = ae.AreaID
JOIN {0}AuditCurve ac ON ac.EquipmentID = e.ID
JOIN (
	SELECT 'USER' AS TestCurveDB, tc.ID AS TestCurveID, co.Model, co.ComponentType, s.Name AS Series, m.Name AS Manufacturer
	FROM {0}TestCurve tc
	JOIN {0}Component co ON co.ID = tc.ComponentID
	JOIN {0}Series s ON s.ID = co.SeriesID
	JOIN {0}Manufacturer m ON m.ID = s.ManufacturerID
	WHERE EXISTS (SELECT 1 FROM {0}TestCurvePoint p WHERE p.TestCurveID = tc.ID AND p.Duration <= @duration AND p.Magnitude >= @magnitude)
	UNION ALL
	SELECT 'PELMETRA', tc.ID, co.Model, co.ComponentType, s.Name, m.Name
	FROM PELMETRA_SHR.TestCurve tc
	JOIN PELMETRA_SHR.Component co ON co.ID = tc.ComponentID
	JOIN PELMETRA_SHR.Series s ON s.ID = co.SeriesID
	JOIN PELMETRA_SHR.Manufacturer m ON m.ID = s.ManufacturerID
	WHERE EXISTS (SELECT 1 FROM PELMETRA_SHR.TestCurvePoint p WHERE p.TestCurveID = tc.ID AND p.Duration <= @duration AND p.Magnitude >= @magnitude)
) c ON c.TestCurveDB = ac.TestCurveDB AND c.TestCurveID = ac.TestCurveID
WHERE f.ID = @facilityID
ORDER BY SectionRank
